/*
 * Holds the last API error given to SetApiErrorResponseModel; each call replaces the previous
 * value, null included.
 */
using BaseRazorClassLibrary.Models;

namespace BaseRazorClassLibrary.Services;

public class HttpErrorDisplayService : IHttpErrorDisplayService
{
    public ApiErrorResponseModel ApiErrorResponseModel { get; private set; }

    public void SetApiErrorResponseModel(ApiErrorResponseModel apiErrorResponseModel)
    {
        ApiErrorResponseModel = apiErrorResponseModel;
    }
}
