/*
 * Date helpers that drop or fill in the time of day on a DateTime and compare calendar days
 * against today. The comparisons all cut both sides down to midnight with Date first, so only the
 * year, month and day count. The other helpers build a new DateTime from the input's year, month
 * and day, with the time set to the start or end of the day or month.
 */
using System.Runtime.InteropServices;
using System;

class CDate
{ 
    /// <summary>
    /// True when the value falls on the same calendar day as DateTime.Now, whatever its time; 00:00
    /// and 23:59 on today both match.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)] public static bool IsToday([MarshalAs(UnmanagedType.Struct)] DateTime pDateTime)
    {
        bool iReturnValue;
        DateTime TodayDate;

        TodayDate = CDate.Date(DateTime.Now);

        if (CDate.Date(pDateTime) == TodayDate)
        {
            iReturnValue = true;
        }
        else
        {
            iReturnValue = false;
        }

        return iReturnValue;
    }

    /// <summary>
    /// True only for days strictly before today, so any time earlier today gives false, because
    /// both sides are cut to midnight.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)] public static bool IsPast([MarshalAs(UnmanagedType.Struct)] DateTime pDateTime)
    {
        bool iReturnValue;
        DateTime TodayDate;

        TodayDate = CDate.Date(DateTime.Now);

        if (CDate.Date(pDateTime) < TodayDate)
        {
            iReturnValue = true;
        }
        else
        {
            iReturnValue = false;
        }

        return iReturnValue;
    }

    /// <summary>
    /// True only for days strictly after today; a later hour today still gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]    public static bool IsFuture([MarshalAs(UnmanagedType.Struct)] DateTime pDateTime)
    {
        bool iReturnValue;
        DateTime TodayDate;

        TodayDate = CDate.Date(DateTime.Now);

        if (CDate.Date(pDateTime) > TodayDate)
        {
            iReturnValue = true;
        }
        else
        {
            iReturnValue = false;
        }

        return iReturnValue;
    }




    /// <summary>
    /// Builds midnight of the same day, dropping the time and any milliseconds.
    /// </summary>
    public static DateTime Date([MarshalAs(UnmanagedType.Struct)] DateTime pDateTime)
    {
        DateTime iReturnValue;
        DateTime iDate;

        iDate = new DateTime(
             pDateTime.Year, pDateTime.Month, pDateTime.Day, 0, 0, 0);

        iReturnValue = iDate;

        return iReturnValue;
    }

    /// <summary>
    /// The end of day is set to whole seconds, 23:59:59, so a value such as 23:59:59.5 on the same
    /// day compares later than this result.
    /// </summary>
    public static DateTime EndOfDate([MarshalAs(UnmanagedType.Struct)] DateTime pDateTime)
    {
        DateTime iReturnValue;
        DateTime iDate;

        iDate = new DateTime(
             pDateTime.Year, pDateTime.Month, pDateTime.Day, 23, 59, 59);

        iReturnValue = iDate;

        return iReturnValue;
    }

    /// <summary>
    /// Midnight on the first day of the input's month.
    /// </summary>
    public static DateTime Month([MarshalAs(UnmanagedType.Struct)] DateTime pDateTime)
    {
        DateTime iReturnValue;
        DateTime iDate;

        iDate = new DateTime(
             pDateTime.Year, pDateTime.Month, 1, 0, 0, 0);

        iReturnValue = iDate;

        return iReturnValue;
    }

    /// <summary>
    /// DaysInMonth picks the last day, so February gives 29 in a leap year and 28 otherwise, at
    /// 23:59:59.
    /// </summary>
    public static DateTime EndOfMonth([MarshalAs(UnmanagedType.Struct)] DateTime pDateTime)
    {
        DateTime iReturnValue;
        DateTime iDate;

        iDate = new DateTime(
             pDateTime.Year, pDateTime.Month,
             DateTime.DaysInMonth(pDateTime.Year, pDateTime.Month),
             23, 59, 59);

        iReturnValue = iDate;

        return iReturnValue;
    }
}
