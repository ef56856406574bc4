/*
 * Holds one player's race result as a single signed number plus display text and, for the tandem
 * drift mode, a per-run breakdown kept as JSON. Point results store the score as a positive value
 * and timed results store the negated time, so sortOrder is larger for the better result in both
 * cases. The drift constructor records one run as leader or chaser. CombineWithSecondTandemRace
 * copies that breakdown into a new result and fills the other role from the second run. Every
 * value constructor ends in PostConstruction, which replaces the value of a disqualified result.
 * GetXDSResultDetails hands out copies, so edits must be written back through SetXDSResultDatails.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace SyncMultiplayer
{
    public class SubroomInfoRaceResult
    {
        /// <summary>
        /// Set from disqualifyReason by PostConstruction; other code may overwrite it later, as the
        /// tandem validation and OnSelfFinished do.
        /// </summary>
        public bool isFinished;
        public DisqualifyReason disqualifyReason = DisqualifyReason.Unknown;
        /// <summary>
        /// Single stored value behind sortOrder, time and points: positive for points, the negated
        /// time for timed results, so 83.5 seconds is kept as -83.5.
        /// </summary>
        [JsonSerialize] private float m_tag;
        public Dictionary<string, string> detailedResult;
        [JsonIgnore] private XDSResultDetails m_cachedXDSDetails;

        /// <summary>
        /// Larger is better: 4600 points beats 3000, and -80 (80 s) beats -95 (95 s).
        /// </summary>
        public float sortOrder => m_tag;

        /// <summary>
        /// Zero for point results; a stored value of exactly 0 reads as both zero time and zero
        /// points.
        /// </summary>
        public float time => m_tag <= 0 ? -m_tag : 0;

        public float points => m_tag >= 0 ? m_tag : 0;

        /// <summary>
        /// Fixed at construction and not recomputed when PostConstruction resets m_tag, so a
        /// disqualified points result still shows its original number.
        /// </summary>
        public string asString = string.Empty;

        /// <summary>
        /// Used by Clone and CombineWithSecondTandemRace, which fill fields directly; it skips
        /// PostConstruction, so isFinished stays false until set.
        /// </summary>
        public SubroomInfoRaceResult()
        {
        }

        public SubroomInfoRaceResult(int points, DisqualifyReason reason = DisqualifyReason.Unknown)
        {
            m_tag = points;
            asString = points.DigitsWithSeparate();
            disqualifyReason = reason;
            PostConstruction();
        }

        /// <summary>
        /// Stores the sum of the two races; for 1200 and 3400 the value is 4600, and the text shows
        /// the first, a dash, the second and the total in parentheses, each formatted by
        /// DigitsWithSeparate.
        /// </summary>
        public SubroomInfoRaceResult(int firstRacePoints, int secondRacePoints, DisqualifyReason reason = DisqualifyReason.Unknown)
        {
            m_tag = firstRacePoints + secondRacePoints;
            asString = firstRacePoints.DigitsWithSeparate() + " - " + secondRacePoints.DigitsWithSeparate() + " (" + ((int)points).DigitsWithSeparate() + ")";
            disqualifyReason = reason;
            PostConstruction();
        }

        /// <summary>
        /// Passes reversed so that a disqualified timed result gets float.MaxValue instead of 0.
        /// </summary>
        public SubroomInfoRaceResult(float time, DisqualifyReason reason = DisqualifyReason.Unknown)
        {
            m_tag = -time;
            asString = UIUtils.TimeToMSMString(time);
            disqualifyReason = reason;
            PostConstruction(true);
        }

        /// <summary>
        /// The score counts only when there is no disqualify reason, and the run fills the leader
        /// fields (drl, tl, l) or the chaser fields (drc, tc, c) depending on isLeader.
        /// </summary>
        public SubroomInfoRaceResult(DriftControllerXDS xds, DisqualifyReason reason, bool isLeader)
        {
            disqualifyReason = reason;
            m_tag = reason.IsEmpty() ? xds.score : 0;
            asString = DriftControllerXDS.ConvertScoresToResultString(m_tag);

            // The last entry of sectors is left out of the breakdown; a null array yields no
            // sectors.
            var sectorsNum = xds.sectors == null ? 0 : xds.sectors.Length - 1;
            var rd = new XDSResultDetails();
            if (isLeader)
            {
                rd.drl = reason;
                rd.tl = asString;
            }
            else
            {
                rd.drc = reason;
                rd.tc = asString;
            }
            for (var i = 0; i < sectorsNum; i++)
            {
                var sector = new XDSResultDetails.Sector();
                rd.s.Add(sector);
                var sectorInfo = xds.sectors[i];
                var finalScores = sectorInfo.GetFinalScores();
                if (isLeader)
                {
                    sector.l = DriftControllerXDS.ConvertScoresToResultString(finalScores);
                }
                else
                {
                    sector.c = DriftControllerXDS.ConvertScoresToResultString(finalScores);
                }
                sector.b = sectorInfo.info.isblank ? 1 : 0;

                // z gets one flag per clipping object in this sector, 1 when activated and 0
                // otherwise, in the order of clippingObjects.
                foreach (var clippingObject in xds.clippingObjects)
                {
                    if(clippingObject != null && clippingObject.sector == i)
                    {
                        sector.z.Add(clippingObject.state == PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Activated ? 1 : 0);
                    }
                }
            }
                     
            // Keeps the breakdown as JSON under the rd key of detailedResult and caches a copy.
            SetXDSResultDatails(rd);
            PostConstruction();
        }
        
        /// <summary>
        /// The new value is this result's points plus the second run's score, so 80 and 70 give
        /// 150. A disqualified first run only contributes 0, while a reason for the second run
        /// resets the whole total to 0 through PostConstruction. This result is left unchanged.
        /// </summary>
        public SubroomInfoRaceResult CombineWithSecondTandemRace(DriftControllerXDS xds, DisqualifyReason reason, bool isLeader)
        {
            var totalScores = reason.IsEmpty() ? xds.score : 0;
            var totalResult = new SubroomInfoRaceResult();
            totalResult.m_tag = points + totalScores;
            totalResult.asString = DriftControllerXDS.ConvertScoresToResultString(totalResult.points);
            totalResult.disqualifyReason = reason;
            // Works on a copy, so the first-run result keeps its own details.
            var rd = GetXDSResultDetails();
            if (isLeader)
            {
                rd.drl = reason;
                // tl and tc hold the second run's score alone, not the combined total.
                rd.tl = DriftControllerXDS.ConvertScoresToResultString(totalScores);
            }
            else
            {
                rd.drc = reason;
                rd.tc = DriftControllerXDS.ConvertScoresToResultString(totalScores);
            }
            var sectorsNum = xds.sectors == null ? 0 : xds.sectors.Length - 1;
            for (var i = 0; i < sectorsNum; i++)
            {
                XDSResultDetails.Sector sector;
                // Sectors from the first run are reused by index and extended if the second run
                // has more.
                if (i < rd.s.Count)
                {
                    sector = rd.s[i];
                }
                else
                {
                    sector = new XDSResultDetails.Sector();
                    rd.s.Add(sector);
                }
                var sectorInfo = xds.sectors[i];
                var finalScores = sectorInfo.GetFinalScores();
                if (isLeader)
                {
                    sector.l = DriftControllerXDS.ConvertScoresToResultString(finalScores);
                }
                else
                {
                    sector.c = DriftControllerXDS.ConvertScoresToResultString(finalScores);
                }
                sector.b = sectorInfo.info.isblank ? 1 : 0;

                foreach (var clippingObject in xds.clippingObjects)
                {
                    if(clippingObject != null && clippingObject.sector == i)
                    {
                        // Appends to the list from the first run, so z ends up with both runs'
                        // flags for a sector.
                        sector.z.Add(clippingObject.state == PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Activated ? 1 : 0);
                    }
                }
            }

            totalResult.SetXDSResultDatails(rd);
            totalResult.PostConstruction();
            return totalResult;
        }

        /// <summary>
        /// Any reason other than Unknown marks the result unfinished and replaces the stored value:
        /// 0 normally, float.MaxValue when reversed is set, as the timed constructor does.
        /// </summary>
        public void PostConstruction(bool reversed = false)
        {
            isFinished = disqualifyReason == DisqualifyReason.Unknown;
            if (!isFinished)
            {
                m_tag = reversed ? float.MaxValue : 0;
            }
        }

        /// <summary>
        /// Caches a deep copy, so later changes the caller makes to rd do not alter this result.
        /// </summary>
        public void SetXDSResultDatails(XDSResultDetails rd)
        {
            detailedResult ??= new Dictionary<string, string>();
            detailedResult["rd"] = JSON.Serialize(rd);
            m_cachedXDSDetails = rd.Clone();
        }

        /// <summary>
        /// Fills the cache lazily from the rd JSON, or with an empty breakdown when none is stored,
        /// and returns a copy on every call; edits take effect only after passing it back to
        /// SetXDSResultDatails.
        /// </summary>
        public XDSResultDetails GetXDSResultDetails()
        {
            if (m_cachedXDSDetails == null)
            {
                if (detailedResult != null && detailedResult.TryGetValue("rd", out var js))
                {
                    m_cachedXDSDetails = JSON.Parse<XDSResultDetails>(js);
                }
                else
                {
                    m_cachedXDSDetails = new XDSResultDetails();
                }
            }
            return m_cachedXDSDetails.Clone();
        }

        /// <summary>
        /// The copy gets its own dictionary and no cached breakdown, so its first
        /// GetXDSResultDetails call parses the rd JSON.
        /// </summary>
        public SubroomInfoRaceResult Clone()
        {
            var result = new SubroomInfoRaceResult
            {
                isFinished = isFinished,
                asString = asString,
                m_tag = m_tag,
                disqualifyReason = disqualifyReason,
            };
            if (detailedResult != null)
            {
                result.detailedResult = new Dictionary<string, string>(detailedResult);
            }
            return result;
        }

        [System.Serializable]
        public class XDSResultDetails
        {
            public DisqualifyReason drl;
            public DisqualifyReason drc;
            public string tl;
            public string tc;
            public List<Sector> s = new List<Sector>();
            /// <summary>
            /// Appended to tl or tc during tandem validation; a lead total containing it is
            /// rejected as a score.
            /// </summary>
            public static readonly string OpponentHasDQStr = "+";
            
            public XDSResultDetails Clone()
            {
                var sectorsList = new List<Sector>(s.Count);
                for (var i = 0; i < s.Count; ++i)
                {
                     sectorsList.Add(s[i].Clone());
                }
                var result = new XDSResultDetails
                {
                    drl = drl,
                    drc = drc,
                    tl = tl,
                    tc = tc,
                    s = sectorsList,
                };
                return result;
            }
            
            [System.Serializable]
            public class Sector
            {
                public int b;
                public string l;
                public string c;
                public List<int> z = new List<int>();

                /// <summary>
                /// Copies z into a new list, so edits to a cloned sector's flags leave the original
                /// untouched.
                /// </summary>
                public Sector Clone()
                {
                    return new Sector
                    {
                        b = b,
                        l = l,
                        c = c,
                        z = new List<int>(z),
                    };
                }
            }
        }
    }
}
