// Stand-in for the comparison tool's error types.
namespace ZalriLio.GarvoRia.Error;

public enum ErrorCode
{
    RgcUnknownError,
    FILE_NOT_FOUND,
    ENGINE_OPTIONS,
    ENGINE_FILTER_FILE,
}

/// <summary>
/// Text plus whether it is safe to show beyond this machine.
/// </summary>
public record SensitiveString(string Text, bool IsSafe)
{
    public static SensitiveString KnownSafe(string text) => new(text, true);

    public static SensitiveString Unsafe(string text) => new(text, false);

    // Only the format is known to be safe: any argument may carry the user's data.
    public static SensitiveString From(FormattableString text) => new(text.ToString(), text.ArgumentCount == 0);
}

public class RgcException(ErrorCode code, SensitiveString message) : Exception(message.Text)
{
    public ErrorCode Code { get; } = code;
}

public static class RgcAssertions
{
    public static void FailIf(bool condition, SensitiveString message)
    {
        if (condition)
            throw UnhandledException(message);
    }

    public static RgcException UnhandledException(SensitiveString message) => new(ErrorCode.RgcUnknownError, message);
}
