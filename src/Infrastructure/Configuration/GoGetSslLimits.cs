namespace Renrelia.Hostpanel.Plugins.GoGetSsl.Infrastructure.Configuration;

/// <summary>
/// The transport budgets for one GoGetSSL exchange, as one object every
/// adapter method shares.
/// </summary>
internal sealed record GoGetSslLimits(TimeSpan Deadline, int MaxBodyBytes, int OrderPageSize)
{
    /// <summary>
    /// The defaults are 30 seconds per exchange, bodies up to 4 * 1024 * 1024 = 4,194,304 bytes,
    /// and pages of 100 orders.
    /// </summary>
    private const int DeadlineSeconds = 30;
    private const int BodyBytes = 4 * 1024 * 1024;
    private const int PageSize = 100;

    /// <summary>
    /// The budgets the adapters use unless told otherwise.
    /// </summary>
    public static GoGetSslLimits Default { get; } = new(
        Deadline: TimeSpan.FromSeconds(DeadlineSeconds),
        MaxBodyBytes: BodyBytes,
        OrderPageSize: PageSize);
}
