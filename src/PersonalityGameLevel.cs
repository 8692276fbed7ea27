/*
 * Binds the shared GameLevel flow to the personality metrics API and session uploader, and logs
 * plain start and end events with the level id.
 */
using GameCommon;
using GameMetricsApi;

public class PersonalityGameLevel : GameLevel
{
    protected override IAPI GetApi()
    {
        return SCAPI.personalityInstance;
    }

    protected override SessionUploader GetSessionUploader()
    {
        return LevelUtils.PersonalitySessionUploader();
    }

    protected override void LogLevelStart()
    {
        this.GetApi().Log("start", levelId);
    }

    protected override void LogLevelEnd()
    {
        this.GetApi().Log("end", levelId);
    }
}
