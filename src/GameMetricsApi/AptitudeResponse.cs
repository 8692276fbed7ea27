using LitJson;

namespace GameMetricsApi {
/// <summary>An aptitude request's outcome, as MetricsApiUtils hands it to the game.</summary>
public class AptitudeResponse {
    public enum Type { Success, ConnectivityError, CriticalServerError }

    public Item[] items = new Item[0];
    public Type type;
    public int? apiCode;
    public int httpStatus;

    public class Item {
        public int id;
        public JsonData data;
    }
}
}
