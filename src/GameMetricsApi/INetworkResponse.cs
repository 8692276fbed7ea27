using LitJson;

namespace GameMetricsApi {
public interface INetworkResponse {
    bool isFinished { get; }
    /// <summary>Finished with an HTTP 2xx status.</summary>
    bool ok { get; }
    /// <summary>The parsed JSON body; an empty object when there was none.</summary>
    JsonData serverResponse { get; }
    /// <summary>0 or less: no reply.</summary>
    int httpStatusCode { get; }
    /// <summary>serverResponse["api_code"] when present and an int.</summary>
    int? GetApiCode();
}
}
