using System;

// The platforms a piece of content is offered on (vinyl categories); None hides it everywhere.
[Flags]
public enum AvailablePlatform
{
	None = 0,
	PC = 1 << 0,
	PS4 = 1 << 1,
	Xbox = 1 << 2,
	Switch = 1 << 3,
	All = PC | PS4 | Xbox | Switch
}
