/*
 * Declares members for objects with a start and optional end date, and for name parts.
 */
using System;

namespace VeldeLin
{
    public interface ILimitedLifetime
    {
        DateTime startDate { get; set; }
        DateTime? endDate { get; set; }
    }

    public interface IFIO
    {
        string FirstName { get; set; }
        string LastName { get; set; }
        string MiddleName { get; set; }
    }
}
