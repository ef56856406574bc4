// Stand-in for the Rewired input plug-in (Rewired.Custom): the definition of a custom controller (made in the Rewired
// editor in the real plug-in); ReInput.controllers.CreateCustomController(id) builds a controller from it.
using System;
using System.Collections.Generic;

namespace Rewired.Custom
{
    public sealed class CustomControllerDefinition
    {
        public CustomControllerDefinition(int id, string name, IList<string> buttonNames, IList<string> axisNames, string hardwareIdentifier = null)
        {
            this.id = id;
            this.name = name;
            this.buttonNames = buttonNames != null ? new List<string>(buttonNames).AsReadOnly() : Array.Empty<string>();
            this.axisNames = axisNames != null ? new List<string>(axisNames).AsReadOnly() : Array.Empty<string>();
            this.hardwareIdentifier = hardwareIdentifier ?? "Custom:" + name;
        }

        public int id { get; }
        public string name { get; }
        public string hardwareIdentifier { get; }
        public IList<string> buttonNames { get; }
        public IList<string> axisNames { get; }
    }
}
