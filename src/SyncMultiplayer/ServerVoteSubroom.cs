/*
 * Two small data holders for subrooms. SubroomSettings is a mutable set of mode, player count,
 * point name and flags, and SetDefaults resets it to a two-player challenge with no flags.
 * ValidatedRoomResult binds a player id to a race result and can't be changed after construction.
 */
using UnityEngine;
using PelvaLix.Statistic;
using GameOverlay;
using Sfs2X.Entities.Data;
using Sfs2X.Exceptions;
using DB;
using DB.Races;
using XDSRace;

namespace SyncMultiplayer
{
    public class SubroomSettings {
        public SubroomMode subroomMode;
        public int playersCount;
        public string pointName;
        public SubroomFlags xdsFlags;

        public void SetDefaults() {
            subroomMode = SubroomMode.Challenge;
            playersCount = 2;
            pointName = string.Empty;
            xdsFlags = SubroomFlags.None;
        }
    }

    public class ValidatedRoomResult
    {
        public readonly PlayerId playerId;
        public readonly SubroomInfoRaceResult result;

        public ValidatedRoomResult(PlayerId playerId, SubroomInfoRaceResult result) {
            this.result = result;
            this.playerId = playerId;
        }
    }
}
