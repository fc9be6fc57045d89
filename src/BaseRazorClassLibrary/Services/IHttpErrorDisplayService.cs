using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.Services;

/// <summary>
/// Keeps the last API error so that the error pages can show it.
/// </summary>
public interface IHttpErrorDisplayService
{
    ApiErrorResponseModel ApiErrorResponseModel { get; }

    void SetApiErrorResponseModel(ApiErrorResponseModel apiErrorResponseModel);
}
