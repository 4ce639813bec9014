/*
 * Talks to a remote backend through named server functions. RestObject is a dictionary-backed
 * record whose save, find and delete calls go through static RestAPI methods. Those methods wrap
 * the record as className plus JSON, post it via CallFunctionAsync to ServerUrl + "/functions/" +
 * name, and unwrap the reply's "result" before calling back. All network work runs as coroutines
 * on the RestAPI component stored in Awake, so that component must have awoken before any static
 * call. GetServerUrl can first ask a config server which backend to use, which changes the URL
 * that later calls post to. PointerRef, DateRef and ImageURL are serializable shapes for typed
 * values, and RestClass holds backend class names.
 */
using System;
using UnityEngine;
using System.Collections;
using Facebook.MiniJSON;
using System.Collections.Generic;

/// <summary>
/// Backend class names passed as className to queries and saves; they are used exactly as written,
/// so the mixed casing among them matters.
/// </summary>
public sealed class RestClass
{
    public const String BattleMessages = "battleMessages";
    public const String CardCollection = "card_collection";
    public const String CardPackHistory = "cardPackHistory";
    public const String Cards = "cards";
    public const String ChatHistory = "ChatHistory";
    public const String Constants = "constants";
    public const String FacebookInvites = "facebookInvites";
    public const String FeaturedCards = "FeaturedCards";
    public const String FriendsLists = "friendsLists";
	public const String HomeScreenTest = "HomeScreenTest";
    public const String InAppStore = "inAppStore";
    public const String InGameCurrencyTracker = "inGameCurrencyTracker";
    public const String LeaderboardsDaily = "leaderboards_Daily";
	public const String Locations = "locations";
    public const String Player = "player";
    public const String PlayerCards = "playerCards";
    public const String PlayerCollections = "playerCollections";
    public const String PlayerNotification = "playerNotification";
    public const String PlayerQuests = "playerQuests";
    public const String PostProc = "postProc";
    public const String PurchaseHistory = "purchaseHistory";
    public const String PVPHistory = "PVPHistory";
    public const String QuestMap = "QuestMap";
    public const String SpinnerHistory = "spinnerHistory";
    public const String SubLocations = "sub_locations";
    public const String TestObject = "TestObject";
    public const String TournamentLB = "tournament_lb";
    public const String TournamentAwards = "tournament_awards";
    public const String TournamentMaster = "tournament_master";
    public const String TournamentUsers = "tournament_users";
}

/// <summary>
/// Serializable reference shape made of __type "Pointer", className and objectId. The parameterless
/// constructor leaves all three null, so only the two-argument constructor yields a complete
/// pointer; only ObjectId can be changed afterwards.
/// </summary>
[Serializable]
public class PointerRef
{
    [SerializeField]
    private string __type;

    [SerializeField]
    private string className;

    [SerializeField]
    private string objectId;

    public PointerRef ()
    {
    }

    public PointerRef (string className, string objectId)
    {
        this.__type = "Pointer";
        this.className = className;
        this.objectId = objectId;
    }

    public string ObjectId {
        get { return objectId; }
        set { objectId = value; }
    }
}

/// <summary>
/// Serializable date shape holding __type "Date" and a round-trip ISO string; the constructor
/// converts to UTC first, so the stored text ends in Z.
/// </summary>
[Serializable]
public class DateRef
{
    [SerializeField]
    private string __type;
    [SerializeField]
    private string iso;

    public DateRef ()
    {
    }

    public DateRef(DateTime dateTimeRepresentation)
    {
        __type = "Date";
        iso = dateTimeRepresentation.ToUniversalTime().ToString ("O");
    }

    public string StringRepresentation {
        get {
            return iso;
        }
    }

    /// <summary>
    /// Null when iso is empty, as after the parameterless constructor or a deserialization without
    /// a value; otherwise the stored text is parsed.
    /// </summary>
    public DateTime? DateTimeRepresentation {
        get {
            if (string.IsNullOrEmpty (iso)) {
                return null;
            }

            return DateTime.Parse (iso);
        }
    }
}

/// <summary>
/// Read-only name/url pair that only serialization can fill, since no constructor or setter assigns
/// the fields.
/// </summary>
[Serializable]
public class ImageURL
{
    [SerializeField]
    private string name;
    [SerializeField]
    private string url;

    public ImageURL ()
    {
    }

    public string Name {
        get {
            return this.name;
        }
    }
    
    public string URL {
        get {
            return this.url;
        }
    }
    
    public override string ToString ()
    {
        return string.Format ("[ImageURL: Name={0}, URL={1}]", Name, URL);
    }
}

/// <summary>
/// Component whose coroutines carry the requests; its serialized fields hold per-environment URLs
/// and keys, picked at call time by ServerData's dev flag.
/// </summary>
public class RestAPI : MonoBehaviour
{
    /// <summary>
    /// Names for the bool passed first to each callback.
    /// </summary>
    private const bool SUCCESS = true;
    private const bool FAILURE = false;
    private const bool LOG_CALLS = false;

    private const string HEROKU = "heroku";
    private const string PARSE = "parse";
    private const string GAE = "gae";

    /// <summary>
    /// Set in Awake and dereferenced by every static entry point, so a call made before any RestAPI
    /// has awoken fails; with several components, the last one to awake serves all calls.
    /// </summary>
    private static RestAPI instance;

    /// <summary>
    /// Compared against HEROKU and GAE in ServerUrl; any other value, including null or unexpected
    /// text from the config server, selects parseUrl.
    /// </summary>
    [SerializeField]
    private string backendService;
    [SerializeField]
    private string parseUrl;
    [SerializeField]
    private string devHerokuUrl;
    [SerializeField]
    private string prodHerokuUrl;
    [SerializeField]
    private string devGaeUrl;
    [SerializeField]
    private string prodGaeUrl;
    [SerializeField]
    private string devAppId;
    [SerializeField]
    private string devRestKey;
    [SerializeField]
    private string prodAppId;
    [SerializeField]
    private string prodRestKey;
    [SerializeField]
    private string configServerUrl;

    /// <summary>
    /// Credentials are chosen per request, so changing the dev flag at runtime affects the next
    /// call.
    /// </summary>
    private string AppId {
        get {
            return (ServerData.Instance.getIsDev ()) ? devAppId : prodAppId;
        }
    }

    private string RestKey {
        get {
            return (ServerData.Instance.getIsDev ()) ? devRestKey : prodRestKey;
        }
    }

    private string ServerUrl {
        get {
            switch (backendService) {
                case HEROKU:
                    return (ServerData.Instance.getIsDev ()) ? devHerokuUrl : prodHerokuUrl;
                case GAE:
                    return (ServerData.Instance.getIsDev ()) ? devGaeUrl : prodGaeUrl;
                default:
                    return parseUrl;
            }
        }
    }

    private string Environment {
        get {
            return (ServerData.Instance.getIsDev ()) ? "pennydev" : "pennyprod";
        }
    }

    /// <summary>
    /// Example: with version "1.2.3" in dev, the query ends in "&amp;env=pennydev&amp;version=123".
    /// Dots are stripped, so "1.23" and "12.3" produce the same key.
    /// </summary>
    private string MemcacheConfigUrl {
        get {
            return Values.memcacheUrl + "?type=config" + 
            "&action=getorload" + 
                "&env=" + Environment + 
                "&version=" + CurrentBundleVersion.version.Replace (".", string.Empty);
        }
    }

    private string MemcacheMetadataUrl {
        get {
            return Values.memcacheUrl + "?type=metadata" + 
            "&action=getorload" + 
                "&env=" + Environment + 
                "&version=" + CurrentBundleVersion.version.Replace (".", string.Empty);
        }
    }

    /// <summary>
    /// Either of two fixed strings, chosen by ServerData.IsAmazon; the initial empty value is
    /// always overwritten.
    /// </summary>
    private string Platform {
        get {
            string platform = string.Empty;

            platform = ServerData.Instance.IsAmazon () ? "amazon" : "android";

            return platform;
        }
    }

    private string Version {
        get {
            string version = CurrentBundleVersion.version.Replace (".", string.Empty);

            return version;
        }
    }

    private void Awake ()
    {
        instance = this;
    }

    /// <summary>
    /// Starts the lookup that sets backendService. Callers should wait for the callback before
    /// making other requests, because each request reads ServerUrl when its coroutine starts.
    /// </summary>
    public static void GetServerUrl (Action<string> callback)
    {
        instance.StartCoroutine (instance.GetServerURLHelper (callback));
    }

    private IEnumerator GetServerURLHelper (Action<string> callback)
    {
        // Example: platform "android" and version "2.0.1" give
        // "...?game=penny&platform=android&version=201".
        string fullUrl = configServerUrl + "?game=penny&platform=" + Platform + "&version=" + Version;

        Debug.Log ("Get Server Url Full Url: " + fullUrl);

        WWW www = new WWW (fullUrl);

        yield return www;
        
        // The response body is stored raw as the backend name, without trimming; text that doesn't
        // exactly equal HEROKU or GAE falls through to parseUrl. On an error the backend is forced
        // to PARSE, so the callback always receives a value.
        if (string.IsNullOrEmpty (www.error)) {
            Debug.Log ("Get Server Url Success: " + www.text);
            backendService = www.text;
        } else {
            Debug.Log ("Get Server Url Failure: " + www.error);
            backendService = PARSE;
        }

        callback.Invoke (backendService);
    }

    /// <summary>
    /// Fetches config or metadata by GET and unwraps the reply the same way as
    /// WebPlayerCallFunctionAsync; only "getConfig" and "getAllMetadata" map to a URL.
    /// </summary>
    private IEnumerator CallMemcache (string function, Action<bool, string, string> callback)
    {
        WWW www = null;

        if (function == "getConfig") {
            Debug.Log (MemcacheConfigUrl);
            www = new WWW (MemcacheConfigUrl);
        } else if (function == "getAllMetadata") {
            Debug.Log (MemcacheMetadataUrl);
            www = new WWW (MemcacheMetadataUrl);
        }
        
        yield return www;
        
        if (string.IsNullOrEmpty (www.error)) {
            // On HTTP success the body is parsed as a JSON object, and its "result" is serialized
            // back to a string, which callers deserialize again into their own shape.
            var data = Json.Deserialize (www.text) as Dictionary<string, object>;
            if (data.ContainsKey ("result")) {
                callback.Invoke (SUCCESS, Json.Serialize (data ["result"]), string.Empty);
            } else if (data.ContainsKey ("error")) {
                callback.Invoke (FAILURE, string.Empty, data ["error"] as string);
            } else {
                callback.Invoke (FAILURE, string.Empty, www.text);
            }
        } else {
            callback.Invoke (FAILURE, string.Empty, www.error + " " + www.text);
        }
    }

    /// <summary>
    /// Serializes data before starting the coroutine, so the payload reflects the dictionary's
    /// contents at call time, not when the request completes.
    /// </summary>
    public static void CallFunctionAsync (string function, Dictionary<string, object> data, 
                                          Action<bool, string, string> callback)
    {
        instance.StartCoroutine (instance.WebPlayerCallFunctionAsync (function, Json.Serialize (data), callback));
    }

    private IEnumerator WebPlayerCallFunctionAsync (string function, 
                                                    string jsonData, 
                                                    Action<bool, string, string> callback)
    {
        // AppId and RestKey follow the dev flag at the moment the coroutine starts, which happens
        // synchronously inside StartCoroutine.
        Dictionary<string, string> headers = new Dictionary<string, string> ();
        headers.Add ("X-Parse-Application-Id", AppId);
        headers.Add ("X-Parse-REST-API-Key", RestKey);
        headers.Add ("Content-Type", "application/json");

        // Supplying a body makes WWW send a POST; the function name is appended to the path, for
        // example ServerUrl + "/functions/saveAsync".
        WWW www = new WWW (ServerUrl + "/functions/" + function, 
                           System.Text.Encoding.UTF8.GetBytes (jsonData),
                           headers);

        yield return www;

        if (string.IsNullOrEmpty (www.error)) {
            var data = Json.Deserialize (www.text) as Dictionary<string, object>;
            // Three outcomes on HTTP success: a "result" key means success; an "error" key passes
            // its value as the message (null if it isn't a string); anything else passes the raw
            // body as the error.
            if (data.ContainsKey ("result")) {
                callback.Invoke (SUCCESS, Json.Serialize (data ["result"]), string.Empty);
            } else if (data.ContainsKey ("error")) {
                callback.Invoke (FAILURE, string.Empty, data ["error"] as string);
            } else {
                callback.Invoke (FAILURE, string.Empty, www.text);
            }
        } else {
            // A transport failure reports the error text followed by whatever body came back.
            callback.Invoke (FAILURE, string.Empty, www.error + " " + www.text);
        }
    }

    /// <summary>
    /// whereClauses arrives as a JSON string (empty for no filter) and is nested inside the
    /// payload, so it is encoded twice on the wire.
    /// </summary>
    public static void QueryAsync (string className, string whereClauses, 
                                   Action<bool, List<RestObject>, string> callback)
    {
        Dictionary<string, object> dict = new Dictionary<string, object> ();
        dict ["className"] = className;
        dict ["whereClauses"] = whereClauses;

        CallFunctionAsync ("queryAsync", dict, (success, jsonData, error)=> {
            if (success) {
                var data = Json.Deserialize (jsonData) as List<object>;
                List<RestObject> objList = new List<RestObject> ();
                for (int i=0; i<data.Count; i++) {
                    // Each returned element is wrapped and stamped with the queried className, so
                    // ClassName works on results and they can be saved or deleted directly.
                    RestObject obj = new RestObject (data [i] as Dictionary<string, object>);
                    obj ["className"] = className;
                    objList.Add (obj);
                }
                callback.Invoke (SUCCESS, objList, string.Empty);
            } else {
                callback.Invoke (FAILURE, null, error);
            }
        });
    }

    /// <summary>
    /// Update path: success requires the unwrapped result to contain "updatedAt"; a reply without
    /// it reports "Unknown Error" even though the function call itself succeeded.
    /// </summary>
    public static void SaveAsync (RestObject obj, Action<bool, string> callback)
    {
        Dictionary<string, object> dict = new Dictionary<string, object> ();
        dict ["className"] = obj.ClassName;
        // ToString serializes the fields without className, __type and fbSessionToken, which is
        // why className is sent as a separate entry.
        dict ["jsonData"] = obj.ToString ();

        CallFunctionAsync ("saveAsync", dict, (success, jsonData, error) => {
            if (success) {
                var data = Json.Deserialize (jsonData) as Dictionary<string,object>;
                if (data.ContainsKey ("updatedAt")) {
                    callback.Invoke (SUCCESS, string.Empty);
                } else {
                    callback.Invoke (FAILURE, "Unknown Error");
                }
            } else {
                callback.Invoke (FAILURE, error);
            }
        });
    }

    /// <summary>
    /// Create path: success needs both createdAt and objectId in the result, and the new objectId
    /// is returned as a string for RestObject.SaveAsync to store.
    /// </summary>
    public static void CreateAsync (RestObject obj, Action<bool, string, string> callback)
    {
        Dictionary<string, object> dict = new Dictionary<string, object> ();
        dict ["className"] = obj.ClassName;
        dict ["jsonData"] = obj.ToString ();

        CallFunctionAsync ("createAsync", dict, (success, jsonData, error) => {
            if (success) {
                var data = Json.Deserialize (jsonData) as Dictionary<string,object>;
                if (data.ContainsKey ("createdAt") && data.ContainsKey ("objectId")) {
                    callback.Invoke (SUCCESS, data ["objectId"].ToString (), string.Empty);
                } else {
                    callback.Invoke (FAILURE, string.Empty, "Unknown Error");
                }
            } else {
                callback.Invoke (FAILURE, string.Empty, error);
            }
        });
    }

    /// <summary>
    /// Sends only className and objectId; any successful function reply counts as a deletion,
    /// without its content being inspected.
    /// </summary>
    public static void DeleteAsync (RestObject obj, Action<bool, string> callback)
    {
        Dictionary<string, object> dict = new Dictionary<string, object> ();
        dict ["className"] = obj.ClassName;
        dict ["objectId"] = obj.ObjectId;

        CallFunctionAsync ("deleteAsync", dict, (success, jsonData, error) => {
            if (success) {
                callback.Invoke (SUCCESS, string.Empty);
            } else {
                callback.Invoke (FAILURE, error);
            }
        });
    }
}

/// <summary>
/// Record held as a plain dictionary of JSON values. The reserved keys objectId, className, __type,
/// createdAt and updatedAt are read through typed properties; every other key is an ordinary field.
/// </summary>
public class RestObject : Dictionary<string, object>
{
    public RestObject ()
    {
    }

    public RestObject (string className)
    {
        this ["className"] = className;
    }

    public RestObject (string className, string objectId)
    {
        this ["className"] = className;
        this ["objectId"] = objectId;
    }

    /// <summary>
    /// Copies entries shallowly, then drops fbSessionToken so records built from server data don't
    /// carry it.
    /// </summary>
    public RestObject (Dictionary<string, object> data)
    {
        foreach (KeyValuePair<string, object> entry in data) {
            this [entry.Key] = entry.Value;
        }

        if (ContainsKey ("fbSessionToken")) {
            Remove ("fbSessionToken");
        }
    }

    public string ObjectId {
        get {
            return Get<string> ("objectId");
        }
    }

    public string ClassName {
        get {
            return Get<string> ("className");
        }
    }

    public string Type {
        get {
            return Get<string> ("__type");
        }
    }

    /// <summary>
    /// Null when missing or empty; otherwise the text is parsed and converted to UTC. These
    /// properties read plain strings, unlike Get&lt;DateTime&gt;, which expects a nested object
    /// with "iso".
    /// </summary>
    public DateTime? UpdatedAt {
        get {
            string updatedAtString = Get<string> ("updatedAt");
            if (String.IsNullOrEmpty (updatedAtString)) {
                return null;
            }

            return DateTime.Parse (updatedAtString).ToUniversalTime ();
        }
    }
    
    public DateTime? CreatedAt {
        get {
            string createdAtString = Get<string> ("createdAt");
            if (String.IsNullOrEmpty (createdAtString)) {
                return null;
            }

            return DateTime.Parse (createdAtString).ToUniversalTime ();
        }
    }

    /// <summary>
    /// Picks a conversion by T: RestObject wraps a nested dictionary, DateTime reads a nested
    /// "iso", Uri reads a nested "url", and anything else goes through Convert.ChangeType. For
    /// example, MiniJSON yields a long for {"level":5}, and Get&lt;int&gt;("level") narrows it to
    /// 5. Any exception, including a missing key, returns default(T), so a missing int reads as 0
    /// and a missing string as null.
    /// </summary>
    public T Get<T> (string key)
    {
        try {
            if (typeof(T) == typeof(RestObject)) {
                return (T)Convert.ChangeType (new RestObject (this [key] as Dictionary<string, object>), typeof(T));
            } else if (typeof(T) == typeof(DateTime)) {
                return (T)Convert.ChangeType (
                    DateTime.Parse ((this [key] as Dictionary<string, object>) ["iso"] as string).ToUniversalTime (), typeof(DateTime));
            } else if (typeof(T) == typeof(Uri)) {
                return (T)Convert.ChangeType (
                    new Uri ((this [key] as Dictionary<string, object>) ["url"] as string), typeof(Uri));
            } else {
                return (T)Convert.ChangeType (this [key], typeof(T));
            }
        } catch (Exception) {
            return default(T);
        }
    }

    /// <summary>
    /// Requires key to already hold a List&lt;object&gt;, which is what MiniJSON produces for JSON
    /// arrays.
    /// </summary>
    public void AddToList (string key, object value)
    {
        (this [key] as List<object>).Add (value);
    }

    /// <summary>
    /// A null value deletes the key instead of storing null, so the field is left out of the
    /// serialized JSON rather than sent as null.
    /// </summary>
    public void Set (string key, object value)
    {
        if (value == null) {
            Remove (key);
        } else {
            this [key] = value;
        }
    }

    /// <summary>
    /// No objectId means the record is new: CreateAsync runs and, on success, stores the returned
    /// id, so the next SaveAsync takes the update path instead.
    /// </summary>
    public void SaveAsync (Action<bool, string> callback)
    {
        if (string.IsNullOrEmpty (ObjectId)) {
            RestAPI.CreateAsync (this, (success, newObjectId, error) => {
                if (success) {
                    this ["objectId"] = newObjectId;
                }
                callback.Invoke (success, error);
            });
        } else {
            RestAPI.SaveAsync (this, callback);
        }
    }

    /// <summary>
    /// Queries the whole class named by ClassName; this object's other fields are not used as
    /// filters, and a null dictionary is sent as an empty string.
    /// </summary>
    public void FindAsync (Dictionary<string, object> whereClauses, Action<bool, List<RestObject>, string> callback)
    {
        RestAPI.QueryAsync (this.ClassName, whereClauses == null ? string.Empty : Json.Serialize (whereClauses), 
                            callback);
    }

    public void DeleteAsync (Action<bool, string> callback)
    {
        RestAPI.DeleteAsync (this, callback);
    }

    /// <summary>
    /// Builds the save/create payload. className and __type are removed while serializing and added
    /// back afterwards, but fbSessionToken is removed permanently, so the method edits the
    /// dictionary in place.
    /// </summary>
    public override string ToString ()
    {
        string jsonString = string.Empty;

        string className = null;
        string typeName = null;

        if (!string.IsNullOrEmpty (ClassName)) {
            className = ClassName;
            Remove ("className");
        }

        if (!string.IsNullOrEmpty (Type)) {
            typeName = Type;
            Remove ("__type");
        }

        if (ContainsKey ("fbSessionToken")) {
            Remove ("fbSessionToken");
        }

        jsonString = Json.Serialize (this);

        if (!string.IsNullOrEmpty (className)) {
            Add ("className", className);
        }

        if (!string.IsNullOrEmpty (typeName)) {
            Add ("__type", typeName);
        }

        return jsonString;
    }

    /// <summary>
    /// Pointer-shaped record with className, objectId and __type "Pointer"; because it has an
    /// objectId, SaveAsync treats it as existing.
    /// </summary>
    public static RestObject CreatePointer (string className, string objectId)
    {
        return new RestObject (className, objectId) {
            { "__type", "Pointer" },
        };
    }

    /// <summary>
    /// The UTC "O" string is yyyy-MM-ddTHH:mm:ss.fffffffZ. Keeping 23 characters cuts it after the
    /// milliseconds, dropping four fractional digits and the Z, and Z is then appended again.
    /// </summary>
    public static RestObject CreateDate (DateTime time)
    {
        return new RestObject {
            { "__type", "Date" },
            { "iso", time.ToUniversalTime ().ToString ("O").Substring (0, 23) + "Z" },
        };
    }
}
