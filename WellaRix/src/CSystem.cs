/*
 * Holds the target platform in Target, which is Unknown (0) until assigned.
 */
using System.Net.Mail;
internal class CSystem
{
    public enum OS
    {
        Windows = 1,
        Mono = 2,
        Unknown = 0
    }

    public static OS Target;
}
