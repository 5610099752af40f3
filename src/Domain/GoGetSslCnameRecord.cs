namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Domain;

/// <summary>
/// One CNAME from an <c>approver_method.dns</c> record, split into its
/// host and its target.
/// </summary>
public sealed record GoGetSslCnameRecord(string Host, string Target)
{
    private const string RecordType = "CNAME";

    /// <summary>
    /// Splits a record apart, or returns nothing when the string is not
    /// one CNAME with its two names.
    /// </summary>
    /// <remarks>
    /// Anything that is not exactly three whitespace-separated fields
    /// with <c>CNAME</c> in the middle is refused.
    /// </remarks>
    public static GoGetSslCnameRecord? TryParse(string record)
    {
        if (string.IsNullOrWhiteSpace(record))
        {
            return null;
        }

        // A null separator splits on any run of whitespace. "_x.example.com. CNAME t.example.net."
        // gives host "_x.example.com." and target "t.example.net.", with their trailing dots kept.
        var fields = record.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries);
        // Exactly three fields are required, so a record that also carries a TTL or class is
        // refused. "cname" matches as well.
        if (fields.Length != 3
            || !string.Equals(fields[1], RecordType, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return new GoGetSslCnameRecord(fields[0], fields[2]);
    }
}
