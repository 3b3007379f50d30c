namespace PrineVik.Licensing;

/// <summary>The terms a trial offer shows: the agreement's version, addresses and text.</summary>
/// <param name="TermsVersion">The version of the terms shown.</param>
/// <param name="TermsUrl">Where the terms are published.</param>
/// <param name="PrivacyUrl">Where the privacy policy is published.</param>
/// <param name="ApprovalText">The text the user agrees to.</param>
/// <param name="NoticeText">The privacy notice for the request form.</param>
public sealed record LicenceTerms(
    string TermsVersion, Uri TermsUrl, Uri PrivacyUrl, string ApprovalText,
    IReadOnlyList<TermsClause> Clauses,
    string? ConsentText, string? ConsentTextVersion, string NoticeText,
    IReadOnlyList<TrialCountry> Countries);

/// <summary>One trial-offer location.</summary>
public sealed record TrialCountry(string Code, string Name)
{
    /// <summary>The Name is the whole of the entry in a list.</summary>
    public override string ToString() => Name;
}

/// <summary>The identity details a trial request uploads, with the limits they keep.</summary>
public sealed record TrialDetails(string FirstName, string LastName, string Company, string Country)
{
    /// <summary>The longest a first or last name may be.</summary>
    public const int NameLength = 80;

    /// <summary>The longest a company name may be.</summary>
    public const int CompanyLength = 120;

    /// <summary>The details trimmed and checked against the offered countries, or null when they do not pass.</summary>
    public TrialDetails? Checked(LicenceTerms terms)
    {
        ArgumentNullException.ThrowIfNull(terms);
        // Each field is cleaned separately; one failing field makes the whole result null rather
        // than a partial record.
        var first = Clean(FirstName, NameLength);
        var last = Clean(LastName, NameLength);
        var company = Clean(Company, CompanyLength);
        // The country must match an offered code exactly, case included; it is not trimmed.
        return first is not null && last is not null && company is not null
            && terms.Countries.Any(c => c.Code == Country)
                ? new TrialDetails(first, last, company, Country) : null;
    }

    /// <summary>A trimmed name or company, when it is one the server would take.</summary>
    public static string? Clean(string? text, int longest)
    {
        var value = text?.Trim();
        // Length is counted after trimming, so "  Ann  " passes as the 3-character "Ann"; a blank
        // or all-space value and any control character, such as a tab or newline inside, give
        // null.
        return value is { Length: > 0 } && value.Length <= longest
            && !value.Any(char.IsControl) ? value : null;
    }
}
