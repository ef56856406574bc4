/*
 * Numbers the user platforms and converts them to bit masks, one bit at the position of each
 * platform's value, and back again. It also decides, against the running overlay's platform,
 * whether a platform icon is shown for another player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PartyGames;

namespace GameOverlay
{
    public static class UserPlatform
    {
        /// <summary>
        /// With _Count at 7, (1 &lt;&lt; 7) - 2 is 126, bits 1 to 6: every platform from Steam to
        /// Void, with Unknown's bit 0 cleared.
        /// </summary>
        public static int AllMask { get { return (1 << (int) Id._Count) - 2; } }

        public enum Id
        {
            Unknown = 0,
            Steam = 1,
            /// <summary>
            /// Values after Steam follow on: PS4 2, Xbox 3, Switch 4, MyGames 5, Void 6. Masks and
            /// PlayerId text store these numbers, so inserting an entry in the middle would shift
            /// them.
            /// </summary>
            PS4,
            Xbox,
            Switch,
            MyGames,
            Void,
            _Count
        }

        public static int ToMask(Id id) { return 1 << (int) id; }

        /// <summary>
        /// Walks the enum in value order, skipping Unknown and stopping at _Count. For example,
        /// mask 6 (bits 1 and 2) yields Steam, then PS4.
        /// </summary>
        public static IEnumerable<Id> GetPlatformsFromMask(int platformMask)
        {
            foreach (Id id in Enum.GetValues(typeof(Id)))
            {
                if (id == Id.Unknown)
                    continue;

                if (id == Id._Count)
                    break;

                if ((platformMask & ToMask((Id) id)) != 0)
                    yield return (Id) id;
            }
        }

        /// <summary>
        /// True when the given platform differs from the running one, always false on Void, and
        /// always true when the running platform is Unknown or any other unlisted value.
        /// </summary>
        public static bool IsNeedShowLocalPlatformIcon(Id platformId)
        {
            var currentPlatform = Overlay.instance.GetPlatform();
            switch (currentPlatform)
            {
                case Id.PS4:
                    return platformId != Id.PS4;
                case Id.Xbox:
                    return platformId != Id.Xbox;
                case Id.Switch:
                    return platformId != Id.Switch;
                case Id.Steam:
                    return platformId != Id.Steam;
                case Id.MyGames:
                    return platformId != Id.MyGames;
                case Id.Void:
                    return false;
                default:
                    return true;
            }
        }
    }
}
