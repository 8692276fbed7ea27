using System.Collections;

namespace GameCommon.Aptitude {
/// <summary>Makes items from server data and converts answers to and from text.</summary>
public interface IItemFactory<I, A> {
    /// <summary>Throws ItemParseException when the data does not make an item.</summary>
    I FromResponseItem(GameMetricsApi.AptitudeResponse.Item item);
    string AnswerToString(A answer);
    /// <summary>Throws ItemParseException when the text is not an answer.</summary>
    A AnswerFromString(string text);
}

/// <summary>A coroutine showing an error message to the player.</summary>
public delegate IEnumerator ErrorShower(string message);

/// <summary>A coroutine taking the player back to the title screen.</summary>
public delegate IEnumerator TitleScreenReturner();
}
