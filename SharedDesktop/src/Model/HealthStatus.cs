/*
 * Three health levels, Good, Warning and Critical, numbered 0, 1 and 2 in that order.
 */
namespace SharedDesktop.Model
{
    public enum HealthStatus
    {
        Good,
        Warning,
        Critical
    }
}
