/*
 * Manages a queue of aptitude items fetched from a metrics API, stores the player's answers keyed
 * by item id, and sends them back in batches. Begin or Resume fetches items, parses them through
 * the item factory into a queue and takes the first as the current item. Resume also reloads
 * answers saved to a local file and skips items already answered. Answer stores an answer and
 * rewrites that file, and Advance submits pending answers before moving to the next item: in the
 * background while items remain queued, otherwise waiting. Submissions share one in-flight
 * coroutine marker, and the new items in each response are filtered against known ids before
 * queuing. The error handler set chosen for each call decides whether server errors return to the
 * title screen and whether connectivity errors are shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GameMetricsApi;

namespace GameCommon.Aptitude {
public class ItemBuffer<I, A> where I: class, IItem {

    const string ANSWERS_FILENAME = ".answers";
    /// <summary>
    /// Handler set for submissions that run behind gameplay: only critical server errors are
    /// handled, so connectivity failures stay silent.
    /// </summary>
    readonly Func<AptitudeResponse, IEnumerator>[] BACKGROUND_ERROR_HANDLERS;
    readonly Func<AptitudeResponse, IEnumerator>[] FOREGROUND_ERROR_HANDLERS;

    /// <summary>
    /// Parsed items waiting behind the current one, in server order; index 0 is taken next.
    /// </summary>
    IList<I> itemQueue = new List<I>();
    // boxed objects with a map per session means answers could overwrite one another if get item IDs overlap
    IDictionary<int, A> answersDict = new Dictionary<int, A>();
    /// <summary>
    /// Zero-based position of the current item within _totalItems.
    /// </summary>
    int _itemNumber;
    int _totalItems;
    I _currentItem;
    // metadata
    string levelId;
    // tools
    GameMetricsApi.IAPI api;
    ErrorShower errorShower;
    TitleScreenReturner titleScreenReturner;
    IItemFactory<I, A> itemFactory;
    /// <summary>
    /// Null when no SubmitAnswers coroutine is running; otherwise the handle from coroutineStarter,
    /// which callers yield on to wait for it.
    /// </summary>
    YieldInstruction submissionInProgress;
    Func<IEnumerator, YieldInstruction> coroutineStarter;
    /// <summary>
    /// Reset before each API request, so the count only spans failures within one request.
    /// </summary>
    int consecutiveConnectivityErrors;
    /// <summary>
    /// Handler set that HandleErrorResponse reads. It is shared state: Begin, Resume and
    /// StartAnswerSubmission replace it, which changes the handling for any request still in
    /// flight.
    /// </summary>
    Func<AptitudeResponse, IEnumerator>[] errorResponseHandlers;
    string supportEmail;
    Action onConnectivityProblem;

    public ItemBuffer(
        GameMetricsApi.IAPI api,
        string levelId,
        ErrorShower errorShower,
        TitleScreenReturner titleScreenReturner,
        Func<IEnumerator, YieldInstruction> coroutineStarter,
        IItemFactory<I, A> itemFactory,
        int itemNumber,
        int totalItems,
        string supportEmail,
        Action onConnectivityProblem = null
    ) {
        this.api = api;
        this.levelId = levelId;
        this.errorShower = errorShower;
        this.titleScreenReturner = titleScreenReturner;
        this.coroutineStarter = coroutineStarter;
        this.itemFactory = itemFactory;
        _itemNumber = itemNumber;
        _totalItems = totalItems;
        _currentItem = null;
        this.supportEmail = supportEmail;
        // A null callback becomes a no-op so it can be passed on without checks.
        this.onConnectivityProblem = onConnectivityProblem ?? (() => {});
        BACKGROUND_ERROR_HANDLERS = new Func<AptitudeResponse, IEnumerator>[] { ShowCriticalErrorResponseAndQuit };
        FOREGROUND_ERROR_HANDLERS = new Func<AptitudeResponse, IEnumerator>[] { ShowCriticalErrorResponseAndQuit, ShowConnectivityErrorResponse };
    }

    public int itemNumber { get { return _itemNumber; } }
    public I currentItem { get { return _currentItem; } }
    /// <summary>
    /// For example, with totalItems 10 this is true at index 10, or as soon as no current item
    /// could be taken.
    /// </summary>
    public bool itemsCompleted { get { return _currentItem == null || _itemNumber >= totalItems ; } }
    /// <summary>
    /// With totalItems 10 this is true from index 9 onward.
    /// </summary>
    public bool isLastItem { get { return _itemNumber >= _totalItems - 1; } }
    public int totalItems { get { return _totalItems; } }

    // returns an IEnumerator for a coroutine that calls the api and prepares the first item.
    // Call under a central coroutine runner (i.e. attached to GameObject)
    public IEnumerator Begin() {
        consecutiveConnectivityErrors = 0;

        AptitudeResponse.Item[] responseItems = null;
        // Foreground handlers let repeated connectivity failures reach the player.
        errorResponseHandlers = FOREGROUND_ERROR_HANDLERS;
        var en = MetricsApiUtils.StartAptitudeLevel(
            api,
            levelId,
            CoroutineUtils.AsDelegatingCoroutine<AptitudeResponse>(
                HandleErrorResponse,
                r => { responseItems = r.items; }
            ),
            onConnectivityProblem
        );
        // Forwards each value the inner enumerator yields so the outer coroutine runner waits on
        // it as well.
        while (en.MoveNext()) {
            yield return en.Current;
        }

        en = HandleItems(responseItems);
        while (en.MoveNext()) {
            yield return en.Current;
        }
        // Stays null if no item could be queued.
        TakeCurrentItem();
    }

    public IEnumerator Resume() {
        consecutiveConnectivityErrors = 0;

        AptitudeResponse.Item[] items = null;
        errorResponseHandlers = FOREGROUND_ERROR_HANDLERS;
        var en = MetricsApiUtils.ResumeAptitudeLevel(
            api,
            levelId,
            CoroutineUtils.AsDelegatingCoroutine<AptitudeResponse>(
                HandleErrorResponse,
                r => { items = r.items; }
            ),
            onConnectivityProblem
        );
        while (en.MoveNext()) {
            yield return en.Current;
        }

        en = HandleItems(items);
        while (en.MoveNext()) {
            yield return en.Current;
        }
        TakeCurrentItem();
        // Runs after the current item is set, because AnswerBufferedItems compares saved answer
        // ids with it.
        ReadAnswersFromFilesystem();
        en = AnswerBufferedItems();
        while (en.MoveNext()) {
            yield return en.Current;
        }
    }

    public void Answer(A answer) {
        // Needs a current item. Answering the same item twice overwrites the earlier answer.
        answersDict[_currentItem.idValue] = answer;
        // The whole dictionary is rewritten on every answer so that Resume can recover it after a
        // restart.
        WriteAnswersToFilesystem();
    }

    // returns an IEnumerator for a coroutine that sends answers for item that have been completed,
    // fetches more items when required, and moves on to the next item
    // Call under a central coroutine runner (i.e. attached to GameObject)
    public IEnumerator Advance() {
        // On the last item, or with none left, every answer must be sent before moving on. With
        // totalItems 10 this branch runs at index 9.
        if (_itemNumber >= totalItems - 1 || currentItem == null) {
            var en = SubmitUntilAllSent();
            while (en.MoveNext())
                yield return en.Current;
        } else if (itemQueue.Count == 0) {
            // There are more items to come but none are queued: wait until a submission response
            // brings items or the submission ends.
            var en = SubmitUntilItems();
            while (en.MoveNext())
                yield return en.Current;
        } else {
            // Items are already queued, so the submission runs in the background and the player
            // advances at once.
            SubmitAndForget();
        }
        // The increment comes after any wait so that TakeCurrentItem sees items the response
        // appended.
        _itemNumber ++;
        TakeCurrentItem();
    }

    // returns an IEnumerator for a coroutine that sends answers for all completed items.
    // Call under a central coroutine runner (i.e. attached to GameObject)
    public IEnumerator End() {
        // Skips the network call when there is nothing left to send.
        if (answersDict.Count > 0) {
            var en = SubmitUntilAllSent();
            while (en.MoveNext())
                yield return en.Current;
        }
        // The file is removed after the wait, so a later Resume finds no answers to resend.
        DeleteAnswersOnFilesystem();
    }

    /// <summary>
    /// Turns an ItemParseException into null so HandleItems can show its error. Other exceptions
    /// propagate.
    /// </summary>
    I WrappedParseSequenceCall(AptitudeResponse.Item item) {
        try {
            return itemFactory.FromResponseItem(item);
        } catch (ItemParseException e) {
            Debug.LogError(string.Format("Error parsing item: {0}", e));
            return null;
        }
    }

    void TakeCurrentItem() {
        if (itemQueue.Count > 0) {
            _currentItem = itemQueue[0];
            itemQueue.RemoveAt(0);
        } else {
            _currentItem = null;
        }
    }

    void WriteAnswersToFilesystem() {
        LitJson.JsonData jsonData = new LitJson.JsonData();
        // Session key and level id are stored so that ReadAnswersFromFilesystem can ignore a file
        // from another session or level.
        jsonData["session_key"] = new LitJson.JsonData(api.sessionKey);
        jsonData["level_id"] = new LitJson.JsonData(levelId);
        LitJson.JsonData answersJson = new LitJson.JsonData();
        foreach (var kv in answersDict) {
            // Item ids are written as strings because JSON object keys are strings. Reading parses
            // them back with int.Parse.
            answersJson[kv.Key.ToString()] = new LitJson.JsonData(itemFactory.AnswerToString(kv.Value));
        }
        jsonData["answers"] = answersJson;

        string answersPath = Path.Combine(DeviceUtils.GetDataDirectory(), ANSWERS_FILENAME);
        try {
            // File.Create truncates any existing file, so only the current answers remain.
            using (StreamWriter writer = new StreamWriter(File.Create(answersPath)))
                LitJson.JsonMapper.ToJson(jsonData, new LitJson.JsonWriter(writer));
        }
        catch (Exception e) {
            // Filesystem failures are logged and swallowed, so answers stay in memory only. Other
            // exceptions are rethrown.
            if (e is IOException || e is UnauthorizedAccessException || e is System.IO.IsolatedStorage.IsolatedStorageException) {
                Debug.LogErrorFormat("Failed to write answers file: {0}", e);
                return;
            }
            throw;
        }
    }

    void ReadAnswersFromFilesystem() {
        const string ANSWERS_FILENAME = ".answers";
        string answersPath = Path.Combine(DeviceUtils.GetDataDirectory(), ANSWERS_FILENAME);
        LitJson.JsonData jsonData = null;
        try {
            // With no file, answersDict is left as it is.
            if (!File.Exists(answersPath))
                return;
            using (StreamReader reader = new StreamReader(File.OpenRead(answersPath)))
                jsonData = LitJson.JsonMapper.ToObject(new LitJson.JsonReader(reader));
        } catch (Exception e) {
            if (e is LitJson.JsonException || e is UnauthorizedAccessException || e is IOException || e is System.IO.IsolatedStorage.IsolatedStorageException) {
                Debug.LogErrorFormat("Failed to read answers file: {0}", e);
                return;
            }
            throw;
        }
        // The answers are built separately and assigned only at the end, so a failure midway
        // leaves answersDict unchanged.
        IDictionary<int, A> answers = new Dictionary<int, A>();
        try {
            JsonUtils.ExpectDictionary(jsonData);
            var sessionKey = JsonUtils.ExpectStringProperty(jsonData, "session_key");
            // If the session or level does not match, the empty dictionary still replaces
            // answersDict, which discards any answers held in memory.
            if (sessionKey == api.sessionKey && JsonUtils.ExpectStringProperty(jsonData, "level_id") == levelId) {
                foreach (DictionaryEntry entry in JsonUtils.ExpectDictionaryProperty(jsonData, "answers")) {
                    answers[int.Parse((string)entry.Key)] = itemFactory.AnswerFromString(JsonUtils.ExpectString((LitJson.JsonData)entry.Value));
                }
            }
        } catch (Exception e) {
            // Covers bad JSON shape, non-numeric or out-of-range keys, and answers the factory
            // cannot parse.
            if (e is JsonContentException || e is FormatException || e is OverflowException || e is ItemParseException) {
                Debug.LogErrorFormat("Failed to parse answers file: {0}", e);
                return;
            }
            throw;
        }
        answersDict = answers;
    }

    void DeleteAnswersOnFilesystem() {
        const string ANSWERS_FILENAME = ".answers";
        string answersPath = Path.Combine(DeviceUtils.GetDataDirectory(), ANSWERS_FILENAME);
        if (File.Exists(answersPath)) {
            try {
                File.Delete(answersPath);
            } catch (Exception e) {
                if (e is UnauthorizedAccessException || e is IOException || e is System.IO.IsolatedStorage.IsolatedStorageException) {
                    Debug.LogErrorFormat("Failed to delete answers file: {0}", e);
                    return;
                }
                throw;
            }
        }
    }

    // returns an IEnumerator for a coroutine that sends bufferred item answers until it finds one for the current item.
    // Call under a central coroutine runner (i.e. attached to GameObject)
    IEnumerator AnswerBufferedItems() {
        // Used as a set of ids, with values unused: these are the answered items stepped past in
        // this loop, and answers for every other id are dropped.
        IDictionary<int, object> itemIdsToKeep = new Dictionary<int, object>();
        // Steps forward while the current item already has a saved answer. Example: saved answers
        // for ids 5 and 7 and items 5, 7, 9 in order. The loop runs twice, keeps 5 and 7, and
        // stops on 9.
        while (currentItem != null && answersDict.ContainsKey(currentItem.idValue)) {
            itemIdsToKeep[currentItem.idValue] = null;
            // With nothing queued, the kept answers are sent and awaited so the response can
            // refill the queue. The set is cleared because SubmitAnswers removes sent ids from
            // answersDict, and RemoveOtherAnswers needs every kept id present.
            if (itemQueue.Count < 1) {
                RemoveOtherAnswers(itemIdsToKeep.Keys);
                itemIdsToKeep.Clear();
                var en = SubmitUntilAllSent();
                while (en.MoveNext())
                    yield return en.Current;
            }
            _itemNumber ++;
            TakeCurrentItem();
        }
        // Drops saved answers for items that were never reached in this pass.
        RemoveOtherAnswers(itemIdsToKeep.Keys);
    }

    void RemoveOtherAnswers(ICollection<int> itemIdsToKeep) {
        IDictionary<int, A> newAnswersDict = new Dictionary<int, A>();
        foreach (int itemId in itemIdsToKeep) {
            // Every kept id must be in answersDict, or the indexer throws KeyNotFoundException.
            newAnswersDict[itemId] = answersDict[itemId];
        }
        answersDict = newAnswersDict;
    }

    IEnumerator HandleItems(AptitudeResponse.Item[] items) {
        // Drops items the buffer already knows, so items sent again are not queued twice.
        items = RemoveReSentItems(items);
        foreach (AptitudeResponse.Item item in items) {
            I i = WrappedParseSequenceCall(item);
            if (i == null) {
                Debug.LogErrorFormat("Failed to parse aptitude item {0}", item.data.ToJson());

                // An unparsable item shows error L004 and returns to the title screen. Items
                // parsed before it stay queued and the rest are skipped.
                string errorCode = "004";
                string errorMessage = String.IsNullOrEmpty(supportEmail)
                    ? string.Format(I18n._("msg", "An error has occurred (code L{0}). Please contact the support email address provided in your invitation."), errorCode)
                    : string.Format(I18n._("msg", "An error has occurred (code L{0}). Please contact support on {1}"), errorCode, supportEmail);
                var enu2 = errorShower(errorMessage);
                while (enu2.MoveNext())
                    yield return enu2.Current;

                var enu3 = titleScreenReturner();
                while (enu3.MoveNext())
                    yield return enu3.Current;

                yield break;
            }
            itemQueue.Add(i);
        }
    }

    // returns an IEnumerator for a coroutine that sends all answers in answersDict,
    // removing them from answersDict as they are sent.
    // Call under a central coroutine runner (i.e. attached to GameObject)
    // only call once a suitable time has passed to avoid races
    IEnumerator SubmitAnswers() {
        // Loops because answers may be added while a request is in flight; each pass sends a
        // snapshot.
        while (answersDict.Count > 0) {
            IDictionary<int, string> answerStrings = new Dictionary<int, string>();
            foreach (var kv in answersDict) {
                answerStrings[kv.Key] = itemFactory.AnswerToString(kv.Value);
            }
            consecutiveConnectivityErrors = 0;

            AptitudeResponse response = null;
            var enu = MetricsApiUtils.SubmitAptitudeItemAnswers(
                api,
                levelId,
                answerStrings,
                CoroutineUtils.AsDelegatingCoroutine<AptitudeResponse>(
                    HandleErrorResponse,
                    r => { response = r; }
                ),
                onConnectivityProblem
            );
            while (enu.MoveNext()) {
                yield return enu.Current;
            }

            // Successfully submitted answers
            foreach (int answeredItemId in answerStrings.Keys) {
                // Only the snapshot's ids are removed, so answers added during the request stay
                // for the next pass.
                answersDict.Remove(answeredItemId);
            }

            // New items from the response are appended behind those already queued.
            enu = HandleItems(response.items);
            while (enu.MoveNext()) {
                yield return enu.Current;
            }
        }
        // Marks that no submission is running; SubmitUntilItems' WaitUntil watches for this.
        submissionInProgress = null;
    }

    void StartAnswerSubmission(Func<AptitudeResponse, IEnumerator>[] errorResponseHandlers) {
        this.errorResponseHandlers = errorResponseHandlers;
        // Only one submission runs at a time. A running one picks up new answers in its loop, so
        // only the handler set changes here.
        if (submissionInProgress == null) {
            // A submission with nothing to send ends inside coroutineStarter and clears this
            // marker, so its finished coroutine is not kept.
            submissionInProgress = new YieldInstruction();
            var submission = coroutineStarter(SubmitAnswers());
            // Otherwise the handle is kept so SubmitUntilAllSent can yield on it.
            if (submissionInProgress != null) submissionInProgress = submission;
        }
    }

    void SubmitAndForget() {
        StartAnswerSubmission(BACKGROUND_ERROR_HANDLERS);
    }

    // returns an IEnumerator for a coroutine that waits for an answer submission if necessary
    // and initiates a new answer submission.
    // Call under a central coroutine runner (i.e. attached to GameObject)
    IEnumerator SubmitUntilAllSent() {
        StartAnswerSubmission(FOREGROUND_ERROR_HANDLERS);
        // A null marker, meaning nothing was sent, resumes on the next frame; a handle waits for
        // the coroutine to finish.
        yield return submissionInProgress;
    }

    // returns an IEnumerator for a coroutine that initiates a new answer submission until it gets an item.
    // Call under a central coroutine runner (i.e. attached to GameObject)
    IEnumerator SubmitUntilItems() {
        StartAnswerSubmission(FOREGROUND_ERROR_HANDLERS);
        // Stops waiting as soon as a response refills the queue, even while the submission
        // continues, or when it ends without items.
        yield return new WaitUntil(() => itemQueue.Count > 0 || submissionInProgress == null);
    }

    IEnumerator ShowCriticalErrorResponseAndQuit(AptitudeResponse response) {
        // Other response types fall through, leaving them to the next handler in the array.
        if (response.type == AptitudeResponse.Type.CriticalServerError) {
            // Prefers the API code with an A prefix and falls back to the HTTP status with an H
            // prefix, for example H500.
            string errorCode = response.apiCode.HasValue
                ? string.Format("A{0}", response.apiCode)
                : string.Format("H{0}", response.httpStatus);
            string errorMessage = String.IsNullOrEmpty(supportEmail)
                ? string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact the support email address provided in your invitation."), errorCode)
                : string.Format(I18n._("msg", "An error has occurred (code {0}). Please contact support on {1}."), errorCode, supportEmail);
            var en = errorShower(errorMessage);
            while (en.MoveNext())
                yield return en.Current;
            en = titleScreenReturner();
            while (en.MoveNext())
                yield return en.Current;
            yield break;
        }
    }

    // show connectivity error only after 2 connecitivity errors in a row
    IEnumerator ShowConnectivityErrorResponse(AptitudeResponse response) {
        if (response.type == AptitudeResponse.Type.ConnectivityError) {
            consecutiveConnectivityErrors ++;
            // The first failure is counted silently. The second shows the message and resets the
            // count, so the third is silent again.
            if (consecutiveConnectivityErrors >= 2) {
                string errorMessage = I18n._("msg", "Please check your internet connection");
                consecutiveConnectivityErrors = 0;
                var en = errorShower(errorMessage);
                while (en.MoveNext())
                    yield return en.Current;
            }
        }
    }

    IEnumerator HandleErrorResponse(AptitudeResponse response) {
        // Runs every handler in array order on the same response, each awaited before the next.
        foreach (var handler in errorResponseHandlers) {
            var en = handler(response);
            while (en.MoveNext())
                yield return en.Current;
        }
    }

    AptitudeResponse.Item[] RemoveReSentItems(AptitudeResponse.Item[] items) {
        IDictionary<int, object> itemIdsSeen = new Dictionary<int, object>();
        // Pending answer ids, the current item and the queued items together form the set of ids
        // already seen.
        foreach (int itemId in answersDict.Keys) {
            itemIdsSeen[itemId] = null;
        }
        if (currentItem != null) {
            itemIdsSeen[currentItem.idValue] = null;
        }
        foreach (IItem item in itemQueue) {
            itemIdsSeen[item.idValue] = null;
        }
        IList<AptitudeResponse.Item> newItems = new List<AptitudeResponse.Item>();
        foreach (AptitudeResponse.Item item in items) {
            // Skips seen ids and keeps the rest in their original order.
            if (itemIdsSeen.ContainsKey(item.id))
                continue;
            newItems.Add(item);
        }
        return newItems.ToArray();
    }
}

}
