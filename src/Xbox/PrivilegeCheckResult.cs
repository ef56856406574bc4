/*
 * Combinable uint flags for privilege-check outcomes; NoIssue is zero, meaning no flag is set.
 */
using System;

namespace Xbox {
[Flags]
public enum PrivilegeCheckResult : uint
{
    NoIssue = 0,
    PurchaseRequired = 1,
    Aborted = 2,
    Banned = 4,
    Restricted = 8,
}
}
