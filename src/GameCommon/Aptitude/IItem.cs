namespace GameCommon.Aptitude {
/// <summary>An aptitude item as ItemBuffer sees it: just its server id.</summary>
public interface IItem {
    int idValue { get; }
}
}
