#if !PLAYFAB_SERVER
#define PLAYFAB_CLIENT
#endif

#if PLAYFAB_CLIENT
using System;
using Rewired;
using Sfs2X.Entities.Variables;
using GameInput;
using Sfs2X.Requests;
using UnityEngine;
using DeviceType = GameInput.DeviceType;

#endif

namespace SyncMultiplayer
{
    public class NetPlayerInputSystem : BaseNetGameSystem
    {
        #region Constants


        public enum PlayerInputDevice
        {
            Keyboard = 0,
            Wheel = 1,
            Gamepad = 2,

            Count,
            Unknown = -1
        }

        private const float INPUT_DEVICE_CHANGED_HZ = 1f;
        #endregion

        #region Fields
        private PlayerInputDevice m_lastSentDeviceType = PlayerInputDevice.Unknown;
        private PlayerInputDevice m_cachedDeviceType = PlayerInputDevice.Unknown;
        private NetworkGame m_game;
        private bool m_subscribed;

        private SetUserVariablesRequest[] m_cachedSetDeviceTypeReqs;

        private TimeKeeper m_timer = new TimeKeeper((int)(1000f / INPUT_DEVICE_CHANGED_HZ));

        #endregion

        #region Properties
        public PlayerInputDevice cachedDeviceType
        {
            get
            {
                if (m_cachedDeviceType == PlayerInputDevice.Unknown)
                {
                    var lastController = InputManager.instance?.lastController;
                    m_cachedDeviceType = ExtractInputDevice(lastController != null ? ControllerMetaInfoManager.GetMetaInfo(lastController) : null);
                }
                return m_cachedDeviceType;
            }
        }
        #endregion

        #region BaseClass Methods
        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);

            // Cache the game object
            m_game = owner.host;

            InitRequestCache(ref m_cachedSetDeviceTypeReqs, (int)PlayerInputDevice.Count);
        }

        public override void OnGameConnect()
        {
            base.OnGameConnect();
            OnReconnect();
        }

        public override void OnReconnect()
        {
            base.OnReconnect();
            var lastInput = ExtractInputDevice(ControllerMetaInfoManager.GetMetaInfo(InputManager.instance.lastController));
            if (m_cachedDeviceType != lastInput)
            {
                m_cachedDeviceType = lastInput;
                SendDeviceTypeChanged(m_cachedDeviceType);
            }

            m_timer.ResetToNow();
            SubscribeOnChangeActiveDevice(true);
        }

        public override void OnDisconnect()
        {
            base.OnDisconnect();
            SubscribeOnChangeActiveDevice(false);
        }

        public override void Update()
        {
            base.Update();

            if (m_lastSentDeviceType != m_cachedDeviceType &&
                m_timer.ShouldExecute)
            {
                SendDeviceTypeChanged(m_cachedDeviceType);
                m_lastSentDeviceType = m_cachedDeviceType;
                m_timer.Reset();
            }
        }
        #endregion

        #region Listener

        private void OnChangeActiveDevice(Controller controller)
        {
            if (controller == null)
                return;

            ControllerMetaInfo metaInfo = ControllerMetaInfoManager.GetMetaInfo(controller);
            PlayerInputDevice newInputDevice = ExtractInputDevice(metaInfo);

            if (m_cachedDeviceType != newInputDevice)
            {
                m_cachedDeviceType = newInputDevice;
            }

        }


        private void SubscribeOnChangeActiveDevice(bool shouldSub)
        {
            if (m_subscribed == shouldSub)
                return;

            if (shouldSub)
                ReInput.controllers.AddLastActiveControllerChangedDelegate(OnChangeActiveDevice);
            else
                ReInput.controllers.RemoveLastActiveControllerChangedDelegate(OnChangeActiveDevice);

            m_subscribed = shouldSub;
        }


        #endregion

        #region Utility methods
        void SendDeviceTypeChanged(PlayerInputDevice type)
        {
            if ((int)type < m_cachedSetDeviceTypeReqs.Length &&
                type != PlayerInputDevice.Unknown)
                m_game.SendRAW(m_cachedSetDeviceTypeReqs[(int)type]);
        }

        PlayerInputDevice ExtractInputDevice(ControllerMetaInfo controllerMeta)
        {
            if (controllerMeta == null)
                return PlayerInputDevice.Keyboard;

            switch (controllerMeta.deviceType)
            {
                case DeviceType.Wheel:
                case DeviceType.Pedals:
                    return PlayerInputDevice.Wheel;
                case DeviceType.Keyboard:
                case DeviceType.Mouse:
                    return PlayerInputDevice.Keyboard;
                case DeviceType.Gamepad:
                    return PlayerInputDevice.Gamepad;
                default:
                    return PlayerInputDevice.Keyboard;
            }
        }

        void InitRequestCache(ref SetUserVariablesRequest[] requestCache, int count)
        {
            if (requestCache == null)
            {
                requestCache = new SetUserVariablesRequest[count];

                for (int i = 0; i < count; i++)
                {
                    var param = new SFSUserVariable("idt", i);
                    param.IsPrivate = false;
                    requestCache[i] = new SetUserVariablesRequest(new SFSUserVariable[] { param });
                }
            }
        }
        #endregion
    }
}
