// Stand-in for the Rewired input plug-in (Rewired.UI.ControlMapper): the plug-in's ready-made binding screen. The game
// has its own binding screens, so this one only keeps whether it is open.
using System;
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        public event Action ScreenOpenedEvent;
        public event Action ScreenClosedEvent;

        public bool isOpen { get; private set; }

        public void Open()
        {
            if (isOpen)
                return;
            isOpen = true;
            ScreenOpenedEvent?.Invoke();
        }

        public void Close(bool save)
        {
            if (!isOpen)
                return;
            isOpen = false;
            ScreenClosedEvent?.Invoke();
        }
    }
}
