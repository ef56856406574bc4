// Stand-in for the Rewired input plug-in (Rewired): identifiers of controllers and of their elements (id and name).
using System;

namespace Rewired
{
    public sealed class ControllerElementIdentifier
    {
        public ControllerElementIdentifier(int id, string name, ControllerElementType elementType)
        {
            this.id = id;
            this.name = name;
            this.elementType = elementType;
            positiveName = elementType == ControllerElementType.Axis ? name + " +" : name;
            negativeName = elementType == ControllerElementType.Axis ? name + " -" : string.Empty;
        }

        public int id { get; }
        public string name { get; }
        public string positiveName { get; }
        public string negativeName { get; }
        public ControllerElementType elementType { get; }

        public override string ToString()
        {
            return name;
        }
    }

    public struct ControllerIdentifier : IEquatable<ControllerIdentifier>
    {
        public ControllerIdentifier(ControllerType controllerType, int controllerId, string hardwareIdentifier, Guid hardwareTypeGuid, Guid deviceInstanceGuid)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
            this.hardwareIdentifier = hardwareIdentifier;
            this.hardwareTypeGuid = hardwareTypeGuid;
            this.deviceInstanceGuid = deviceInstanceGuid;
        }

        public ControllerType controllerType { get; }
        public int controllerId { get; }
        public string hardwareIdentifier { get; }
        public Guid hardwareTypeGuid { get; }
        public Guid deviceInstanceGuid { get; }

        public bool Equals(ControllerIdentifier other)
        {
            return controllerType == other.controllerType && controllerId == other.controllerId &&
                   hardwareIdentifier == other.hardwareIdentifier && hardwareTypeGuid == other.hardwareTypeGuid &&
                   deviceInstanceGuid == other.deviceInstanceGuid;
        }

        public override bool Equals(object obj)
        {
            return obj is ControllerIdentifier other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(controllerType, controllerId, hardwareIdentifier, hardwareTypeGuid, deviceInstanceGuid);
        }

        public static bool operator ==(ControllerIdentifier a, ControllerIdentifier b) => a.Equals(b);
        public static bool operator !=(ControllerIdentifier a, ControllerIdentifier b) => !a.Equals(b);
    }
}
