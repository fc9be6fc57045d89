/*
 * Four log levels, declared from Information up to Fatal.
 */
namespace BaseRazorClassLibrary.Enums;

public enum LogEventLevel
{
    Information,
    Error,
    Critical,
    Fatal
}
