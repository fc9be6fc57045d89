using Microsoft.AspNetCore.Components;

namespace BaseRazorClassLibrary.Shared;

/// <summary>
/// A component whose pending requests are cancelled when it is disposed (the token stays readable afterwards,
/// for code that was still running).
/// </summary>
public abstract class ComponentWithCancellationToken : ComponentBase, IDisposable
{
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    protected CancellationToken ComponentCancellationToken => _cancellationTokenSource.Token;

    public virtual void Dispose()
    {
        if (!_cancellationTokenSource.IsCancellationRequested)
        {
            _cancellationTokenSource.Cancel();
        }
        GC.SuppressFinalize(this);
    }
}
