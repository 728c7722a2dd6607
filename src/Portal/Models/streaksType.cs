/*
 * Names three streak kinds with explicit values starting at one.
 */
namespace Portal.Models
{
    /// <summary>
    /// Zero matches no member, so default(streaksType) is unnamed.
    /// </summary>
    internal enum streaksType
    {
        Recognation = 1,
        Organiser = 2,
        Wrapup = 3
    }
}
