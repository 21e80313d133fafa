/*
 * Converts object values, such as boxed database fields, to strings and value types. The ObjToP
 * methods return a nullable, null for null input. The ObjToN methods return 0 or false for null.
 * The unprefixed ones cast directly and throw NullReferenceException on null. All are unboxing
 * casts, so the boxed type must match exactly: a boxed int passed to ObjToPInt16 throws
 * InvalidCastException.
 */
using System;
using System.Runtime.InteropServices;
internal class CSyntax
{
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IsEmpty(object pObject)
    {
        // True only for null or an object equal to the empty string; 0 and DBNull.Value give
        // false.
        return pObject == null || pObject.Equals("");
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool IsNull(object pObject)
    {
        // Treats DBNull.Value like null. The value-type converters below check only for null, so
        // DBNull.Value makes them throw InvalidCastException.
        return pObject == null || DBNull.Value.Equals(pObject);
    }

    public static string ObjToString(object pObject)
    {
        // A non-null value that is not a string also gives null, through the as cast.
        return (!IsNull(pObject)) ? (pObject as string) : null;
    }

    public static short? ObjToPInt16(object pObject)
    {
        return (pObject != null) ? new short?((short)pObject) : ((short?)null);
    }

    public static int? ObjToPInt32(object pObject)
    {
        return (pObject != null) ? new int?((int)pObject) : ((int?)null);
    }

    public static long? ObjToPInt64(object pObject)
    {
        return (pObject != null) ? new long?((long)pObject) : ((long?)null);
    }

    public static decimal? ObjToPDecimal(object pObject)
    {
        return (pObject != null) ? new decimal?((decimal)pObject) : ((decimal?)null);
    }

    public static byte? ObjToPByte(object pObject)
    {
        return (pObject != null) ? new byte?((byte)pObject) : ((byte?)null);
    }

    public static char? ObjToPChar(object pObject)
    {
        return (pObject != null) ? new char?((char)pObject) : ((char?)null);
    }

    public static double? ObjToPDouble(object pObject)
    {
        return (pObject != null) ? new double?((double)pObject) : ((double?)null);
    }

    public static bool? ObjToPBoolean(object pObject)
    {
        return (pObject != null) ? new bool?((bool)pObject) : ((bool?)null);
    }

    public static DateTime? ObjToPDateTime(object pObject)
    {
        return (pObject != null) ? new DateTime?((DateTime)pObject) : ((DateTime?)null);
    }

    public static int ObjToNInt32(object pObject)
    {
        return (pObject != null) ? ((int)pObject) : 0;
    }

    public static decimal ObjToNDecimal(object pObject)
    {
        return (pObject != null) ? ((decimal)pObject) : 0m;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool ObjToNBoolean(object pObject)
    {
        return pObject != null && (bool)pObject;
    }

    public static byte ObjToNByte(object pObject)
    {
        return (pObject != null) ? ((byte)pObject) : ((byte)0);
    }

    public static long ObjToNInt64(object pObject)
    {
        return (pObject != null) ? ((long)pObject) : 0L;
    }

    public static int ObjToInt32(object pObject)
    {
        return (int)pObject;
    }

    public static decimal ObjToDecimal(object pObject)
    {
        return (decimal)pObject;
    }

    public static DateTime ObjToDateTime(object pObject)
    {
        return (DateTime)pObject;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool ObjToBoolean(object pObject)
    {
        return (bool)pObject;
    }

    public static byte[] ObjToByteArray(object pObject)
    {
        return pObject as byte[];
    }

    public static string Nbsp(object pValue)
    {
        // Null or empty values become the HTML entity &nbsp;, anything else its ToString().
        return (pValue != null && !pValue.Equals("")) ? pValue.ToString() : "&nbsp;";
    }
}
