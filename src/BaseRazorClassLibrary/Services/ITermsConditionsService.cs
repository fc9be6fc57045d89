using BaseRazorClassLibrary.ViewModels.TermsConditions;
using Microsoft.AspNetCore.Components.Forms;

namespace BaseRazorClassLibrary.Services;

public interface ITermsConditionsService
{
    /// <summary>The terms and conditions in force in the signed-in user's context; null when there are none.</summary>
    Task<TermsConditionsViewModel> GetActiveTermsConditions(CancellationToken cancellationToken);

    /// <summary>Uploads a PDF file as the new terms and conditions.</summary>
    Task<HttpResponseMessage> UpdateTermsAndConditionsFile(IBrowserFile file, CancellationToken cancellationToken);
}
