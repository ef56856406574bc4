/*
 * Keeps up to 32 ControllerMetaInfo entries in a fixed slot array and links each Rewired
 * Controller to its slot by writing the slot index as a string into controller.tag. A lookup
 * parses the tag back and accepts it only when that slot holds meta info for the same controller
 * object, so a stale or unrelated tag gives -1. GetMetaInfo and the Name and ToStringInfo
 * extensions register the controller on first use; TryGetMetaInfo never does. Clear empties the
 * slots but leaves the tags, which then fail the ownership check.
 */
using System;
using Rewired;

namespace GameInput
{
    public static class ControllerMetaInfoManager
    {
        private const int MAX_DEVICES = 32;

        private static ControllerMetaInfo[] slots = new ControllerMetaInfo[MAX_DEVICES];

        public static void Clear()
        {
            for (int i = 0; i < MAX_DEVICES; ++i)
                slots[i] = null;
        }

        public static ControllerMetaInfo TryGetMetaInfo(this Controller controller)
        {
            var deviceSlot = GetDeviceSlot(controller);
            return deviceSlot == -1 ? null : slots[deviceSlot];
        }

        public static ControllerMetaInfo GetMetaInfo(this Controller controller)
        {
            var deviceSlot = GetDeviceSlot(controller);
            // Returns null when the controller is unregistered and all 32 slots are taken.
            return deviceSlot == -1 ? RegisterDevice(controller, controller.name) : slots[deviceSlot];
        }

        public static string Name(this Controller controller)
        {
            var meta = controller.GetMetaInfo();
            return meta.name;
        }

        public static string ToStringInfo(this Controller controller)
        {
            if (controller == null) return "Null";
            var meta = controller.GetMetaInfo();
            return meta.ToString();
        }

        public static ControllerMetaInfo RegisterDevice(Controller controller, String controllerName)
        {
            var deviceSlot = GetDeviceSlot(controller);
            if (deviceSlot != -1)
                return slots[deviceSlot];
            // Takes the lowest free slot.
            for (int i = 0; i < MAX_DEVICES; ++i)
            {
                if (slots[i] == null)
                {
                    deviceSlot = i;
                    break;
                }
            }
            if (deviceSlot == -1) return null;

            // The tag is the only link from the controller to its slot; lookups depend on it.
            controller.tag = deviceSlot.ToString();
            slots[deviceSlot] = new ControllerMetaInfo(controller, controllerName);
            return slots[deviceSlot];
        }

        public static void UnregisterDevice(Controller controller)
        {
            var deviceSlot = GetDeviceSlot(controller);
            if (deviceSlot != -1)
                slots[deviceSlot] = null;
        }

        private static int GetDeviceSlot(Controller controller)
        {
            // An empty or null tag means the controller was never registered here.
            if (String.IsNullOrEmpty(controller.tag))
                return -1;

            var currentTag = controller.tag;
            // A one-character tag is turned into a number by subtracting '0', so "7" gives 7;
            // longer tags go through int.Parse, which throws on non-numeric text.
            var slot = currentTag.Length == 1 ? controller.tag[0] - '0' : int.Parse(currentTag);
            // The reference check rejects a tag left over from a cleared slot or a slot now owned
            // by another controller.
            if (slot >= MAX_DEVICES || slots[slot] == null ||
                slots[slot].rewiredController != controller)
                return -1;

            return slot;
        }
    }
}
