/*
 * Declares a lookup of a country's rules for a tenant; the result may be null.
 */
using BaseRazorClassLibrary.Models;

namespace Spa.Services;

public interface IValidationsService
{
    Task<CountryRules?> GetCountryRules(string tenantId, string country, CancellationToken cancellationToken);
}
