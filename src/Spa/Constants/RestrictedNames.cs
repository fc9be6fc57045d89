/*
 * Holds three lists of restricted values: an email domain, individual names, and company
 * legal-form abbreviations, with many forms written both with and without periods or spaces.
 */
namespace Spa.Constants;

public static class RestrictedNames
{
    public static readonly List<string> InvalidDomains = ["@microsoft.com"];
    public static readonly List<string> InvalidIndividualNames = ["test", "admin", "nobody", "testing"];
    public static readonly List<string> InvalidCompanyAbbreviations = [
        "c p a", "pty", "l. l. c.", "gmbh", "c.p.a.",
        "pty ltd", "l.l.c.", "plc", "l.l.p.", "pte ltd",
        "l l p", "wll", "c. p. a.", "private limited",
        "corp", "lda", "l. l. p.", "pvt", "corporation",
        "sarl", "l l c", "pvt ltd", "inc", "kft",
        "corp.", "zrt", "incorporated", "ltd", "llc.",
        "ooo", "limited", "ltd."
    ];
}
