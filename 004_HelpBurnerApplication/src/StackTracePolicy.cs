/*
 * Three choices for when stack traces apply: only when debugging or running locally, always, or
 * never.
 */
namespace HelpBurnerApplication
{
    public enum StackTracePolicy
    {
        OnlyWhenDebuggingOrRunningLocally = 0,
        Always = 1,
        Never = 2
    }
}
