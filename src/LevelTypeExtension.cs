/*
 * Maps APTITUDE to ACHIEVEMENT and every other level type to APTITUDE.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class LevelTypeExtension {
    public static LevelType Opposite(this LevelType levelType) {
        return levelType == LevelType.APTITUDE ? LevelType.ACHIEVEMENT : LevelType.APTITUDE;
    }
}
