/*
 * Declares the 46 currencies offered, each named by its three-letter code. JSON writes the code,
 * and reading accepts that code in any case or the numeric Id. CompareTo and FromId work on the
 * Id, so with Ids given in alphabetical order of the code, sorting by Id sorts alphabetically.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace BaseRazorClassLibrary.Enumerations;

/// <summary>
/// A currency, named by its ISO 4217 code (e.g. EUR).
/// </summary>
[JsonConverter(typeof(EnumerationJsonConverter))]
[TypeConverter(typeof(EnumerationTypeConverter))]
public class Currency : Enumeration<Currency>
{
    /// <summary>
    /// Ids run from 1 to 46 with no gaps; a new currency needs an unused Id, because FromId returns
    /// the first field that matches, and a duplicate would make the later field unreachable by Id.
    /// </summary>
    public static readonly Currency AED = new(1, nameof(AED));
    public static readonly Currency ARS = new(2, nameof(ARS));
    public static readonly Currency AUD = new(3, nameof(AUD));
    public static readonly Currency BGN = new(4, nameof(BGN));
    public static readonly Currency BRL = new(5, nameof(BRL));
    public static readonly Currency CAD = new(6, nameof(CAD));
    public static readonly Currency CHF = new(7, nameof(CHF));
    public static readonly Currency CLP = new(8, nameof(CLP));
    public static readonly Currency CNY = new(9, nameof(CNY));
    public static readonly Currency COP = new(10, nameof(COP));
    public static readonly Currency CZK = new(11, nameof(CZK));
    public static readonly Currency DKK = new(12, nameof(DKK));
    public static readonly Currency EGP = new(13, nameof(EGP));
    public static readonly Currency EUR = new(14, nameof(EUR));
    public static readonly Currency GBP = new(15, nameof(GBP));
    public static readonly Currency HKD = new(16, nameof(HKD));
    public static readonly Currency HUF = new(17, nameof(HUF));
    public static readonly Currency IDR = new(18, nameof(IDR));
    public static readonly Currency ILS = new(19, nameof(ILS));
    public static readonly Currency INR = new(20, nameof(INR));
    public static readonly Currency ISK = new(21, nameof(ISK));
    public static readonly Currency JPY = new(22, nameof(JPY));
    public static readonly Currency KRW = new(23, nameof(KRW));
    public static readonly Currency MXN = new(24, nameof(MXN));
    public static readonly Currency MYR = new(25, nameof(MYR));
    public static readonly Currency NGN = new(26, nameof(NGN));
    public static readonly Currency NOK = new(27, nameof(NOK));
    public static readonly Currency NZD = new(28, nameof(NZD));
    public static readonly Currency PEN = new(29, nameof(PEN));
    public static readonly Currency PHP = new(30, nameof(PHP));
    public static readonly Currency PKR = new(31, nameof(PKR));
    public static readonly Currency PLN = new(32, nameof(PLN));
    public static readonly Currency QAR = new(33, nameof(QAR));
    public static readonly Currency RON = new(34, nameof(RON));
    public static readonly Currency RSD = new(35, nameof(RSD));
    public static readonly Currency RUB = new(36, nameof(RUB));
    public static readonly Currency SAR = new(37, nameof(SAR));
    public static readonly Currency SEK = new(38, nameof(SEK));
    public static readonly Currency SGD = new(39, nameof(SGD));
    public static readonly Currency THB = new(40, nameof(THB));
    public static readonly Currency TRY = new(41, nameof(TRY));
    public static readonly Currency TWD = new(42, nameof(TWD));
    public static readonly Currency UAH = new(43, nameof(UAH));
    public static readonly Currency USD = new(44, nameof(USD));
    public static readonly Currency VND = new(45, nameof(VND));
    public static readonly Currency ZAR = new(46, nameof(ZAR));

    /// <summary>
    /// With a private constructor no other instances can exist, so List, which reads the public
    /// static fields by reflection, sees exactly the fields declared above.
    /// </summary>
    private Currency(int id, string name) : base(id, name) { }
}
