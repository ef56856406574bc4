public enum RaceMode { Drift, TimeAttack, Freeride, HalloweenEvent, XDS, Dyno, NetworkFreeride, Top32, Top32NetRace, Top32ViewReplay }
