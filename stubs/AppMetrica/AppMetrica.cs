// Stands in for the Yandex AppMetrica analytics SDK (global namespace): reports are accepted and dropped.
using System.Collections.Generic;

public interface IYandexAppMetrica
{
    void ReportEvent(string message, Dictionary<string, object> parameters);
    void ReportRevenue(YandexAppMetricaRevenue revenue);
    void ReportUserProfile(YandexAppMetricaUserProfile profile);
    void SendEventsBuffer();
}

public class AppMetrica : IYandexAppMetrica
{
    public static IYandexAppMetrica Instance { get; } = new AppMetrica();

    public void ReportEvent(string message, Dictionary<string, object> parameters) { }

    public void ReportRevenue(YandexAppMetricaRevenue revenue) { }

    public void ReportUserProfile(YandexAppMetricaUserProfile profile) { }

    public void SendEventsBuffer() { }
}

public class YandexAppMetricaRevenue
{
    /// <summary>
    /// Price and currency are dropped; the SDK's revenue object keeps them.
    /// </summary>
    public YandexAppMetricaRevenue(double price, string currency) { }

    public YandexAppMetricaReceipt Receipt { get; set; }
}

public class YandexAppMetricaReceipt
{
    public string Data { get; set; }
    public string Signature { get; set; }
}

public class YandexAppMetricaUserProfile
{
    /// <summary>
    /// Updates are ignored and the profile comes back unchanged; the SDK applies each one.
    /// </summary>
    public YandexAppMetricaUserProfile ApplyFromArray(List<YandexAppMetricaUserProfileUpdate> updates) => this;
}

public class YandexAppMetricaUserProfileUpdate { }

public class YandexAppMetricaNumberAttribute
{
    public YandexAppMetricaNumberAttribute(string key) { }

    public YandexAppMetricaUserProfileUpdate WithValue(double value) => new YandexAppMetricaUserProfileUpdate();
}

public class YandexAppMetricaBooleanAttribute
{
    public YandexAppMetricaBooleanAttribute(string key) { }

    public YandexAppMetricaUserProfileUpdate WithValue(bool value) => new YandexAppMetricaUserProfileUpdate();
}

public class YandexAppMetricaStringAttribute
{
    public YandexAppMetricaStringAttribute(string key) { }

    public YandexAppMetricaUserProfileUpdate WithValue(string value) => new YandexAppMetricaUserProfileUpdate();
}
