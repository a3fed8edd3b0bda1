/*
 * Builds Facebook request data and Open Graph object descriptions from a JSON table of named
 * objects, and publishes Open Graph actions and scores through FacebookConnect. A shared instance
 * holds the table, which is either passed to load or read lazily from the "opengraph" asset on the
 * first lookup. getObject finds a key's entry and may pick a test group from a weights CSV. It
 * then copies the fields that the entry's type allows, preferring group and English variants of
 * each field. getRequest turns such an object into a RequestItem, while publish and publishScore
 * only build Graph API paths and hand them on.
 */
namespace library.social {
    using data;
    using sys;
    using Facebook.Unity;
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    public class GraphObjectFactory {
        /// <summary>
        /// Each constant is the row index of its type in VALID_FIELDS and REQUIRED_FIELDS, so the
        /// rows of both tables must stay in this order.
        /// </summary>
        private const int OBJECT_TYPE_FEEDPOST = 0;
        private const int OBJECT_TYPE_REQUEST = 1;
        private const int OBJECT_TYPE_NOTIFICATION = 2;
        private const int OBJECT_TYPE_OPENGRAPH = 3;
        private const int OBJECT_TYPE_SUBSCRIPTION = 4;
        private const int OBJECT_TYPE_CURRENCY = 5;

        private const int OBJECT_TYPE_FEEDGAME = 6;
        private const int OBJECT_TYPE_ACHIEVEMENT = 7;

        private static GraphObjectFactory instance;

        private Dictionary<string, object> data;

        /// <summary>
        /// Per type, the fields copied from the object data into the result, in the order getObject
        /// reads them. getRequest reads the request fields by their position in that row, so
        /// reordering the row changes what it reads.
        /// </summary>
        private string[][] VALID_FIELDS = new string[][]{
            //object_type_feedpost
			new string[] { "type", "title", "description", "image", "link", "throttle", "game_object_id", "quantity" },

            //object_type_request
			new string[] { "type", "title", "description", "subtype", "game_object_id", "quantity" },

            //object_type_nofication
			new string[] { "type", "description", "game_object_id", "quantity" },

            //object_type_opengraph
			new string[] { "type", "title", "description", "image" },

            //object_type_subscription
			new string[] { "type", "title", "description", "image", "fbpayment:price", "fbpayment:alternate_price", "fbpayment:trial_duration" },

            //object_type_currency
			new string[] { "type", "title", "description", "image", "fbpayment:rate" },

            //object_type_game_feedpost
			new string[] { "type", "title", "description", "image", "og:video", "og:video:type", "og:video:width", "og:video:height" },

            //object_type_game_achievement
			new string[] { "type", "title", "description", "image", "game:points" }
        };
        /// <summary>
        /// Parallel to VALID_FIELDS: each flag says whether the field at the same position must be
        /// present, so each row needs at least as many flags as its field row has names. For a feed
        /// post, only game_object_id and quantity may be missing.
        /// </summary>
        private bool[][] REQUIRED_FIELDS = new bool[][]{
            //object_type_feedpost
            new bool[] { true, true, true, true, true, true, false, false },

            //object_type_request
            new bool[] { true, true, true, true, true, true },

            //object_type_nofication
            new bool[] { true, true, true, true },

            //object_type_opengraph
            new bool[] { true, true, true, true },

            //object_type_subscription
            new bool[] { true, true, true, true, true, true, true },

            //object_type_currency
            new bool[] { true, true, true, true, true },

            //object_type_game_feedpost
            new bool[] { true, true, true, true, true, true, true, true},

            //object_type_game_achievement
            new bool[] { true, true, true, true, true }
        };

        /// <summary>
        /// domain is the action namespace and hostURL the base of the object URLs that publish
        /// builds.
        /// </summary>
        private string domain = "evilisland";
        private string hostURL = "http://minigame-dev.gamehost.example/evilisland/";

        /// <summary>
        /// Every construction replaces the shared instance. A second construction only logs a
        /// warning; the earlier object stays usable but getInstance no longer returns it.
        /// </summary>
        public GraphObjectFactory() {
            if(instance != null) {
                Debug.LogWarning("GraphObjectFactory is a singleton");
            }
            instance = this;
        }

        /// <summary>
        /// Creates the shared instance on first use. The constructor stores it, so the new
        /// expression needs no assignment here.
        /// </summary>
        public static GraphObjectFactory getInstance() {
            if(instance == null) {
                new GraphObjectFactory();
            }
            return instance;
        }

        /// <summary>
        /// Replaces the object table. Calling this before any lookup keeps getObjectData from
        /// reading the asset.
        /// </summary>
        public void load(Dictionary<string, object> data) {
            this.data = data;
        }

        /// <summary>
        /// Returns the entry for key, loading the table from the "opengraph" JSON asset when none
        /// was given. The dictionary indexer requires key to exist in the table; a table that fails
        /// to load yields null with a warning.
        /// </summary>
        private Dictionary<string, object> getObjectData(string key) {
            if(data == null) {
                data = Assets.getInstance().getJson("opengraph", null, true);
                if(data != null)
                    return (Dictionary<string, object>)data[key];
                else {
                    Debug.LogWarning("opengraph data not loaded!");
                    return null;
                }
            } else
                return (Dictionary<string, object>)data[key];
        }

        /// <summary>
        /// Looks up a field by trying field_en_group, field_group, field_en and field in that
        /// order, and returns the first non-null value or null. For field "title" and group "B",
        /// the keys are title_en_B, title_B, title_en, then title. The language is fixed to "en".
        /// </summary>
        private object getObjectField(Dictionary<string, object> rawData, string field, string group) {
            string lc = "en";
            object value = null;
            string fieldKey;
            if(group != null) {
                fieldKey = field + '_' + lc + '_' + group;
                rawData.TryGetValue(fieldKey, out value);

                // TryGetValue leaves value null on a miss, so only then does the key fall back to
                // the group form without the language; on a hit, the second lookup repeats the
                // same key.
                if(value == null) {
                    fieldKey = field + '_' + group;
                }
                rawData.TryGetValue(fieldKey, out value);
            }

            // Also reached when no group was chosen, so ungrouped lookups start here.
            if(value == null) {
                fieldKey = field + '_' + lc;
                rawData.TryGetValue(fieldKey, out value);

                if(value == null) {
                    fieldKey = field;
                }
                rawData.TryGetValue(fieldKey, out value);
            }

            return value;
        }

        /// <summary>
        /// Maps the entry's type string to a row index. Any unlisted string, including an empty
        /// one, is treated as a plain Open Graph object.
        /// </summary>
        private int getType(string typeName) {
            switch(typeName) {
                case "feedpost":
                    return OBJECT_TYPE_FEEDPOST;
                case "request":
                    return OBJECT_TYPE_REQUEST;
                case "notification":
                    return OBJECT_TYPE_NOTIFICATION;
                case "fbpayment:subscription":
                    return OBJECT_TYPE_SUBSCRIPTION;
                case "fbpayment:currency":
                    return OBJECT_TYPE_CURRENCY;
                case "game":
                    return OBJECT_TYPE_FEEDGAME;
                case "game.achievement":
                    return OBJECT_TYPE_ACHIEVEMENT;
                default:
                    return OBJECT_TYPE_OPENGRAPH;
            }
        }

        /// <summary>
        /// Builds the field dictionary for key. Returns null when the entry is missing, has a null
        /// type, or lacks a required field.
        /// </summary>
        private Dictionary<string, object> getObject(string key, Dictionary<string,object> _params = null) {
            Dictionary<string, object> objData = getObjectData(key);

            if(objData == null) {
                Debug.LogWarning("object " + key + " is null, returning null");
                return null;
            }

            // The letters name both the weight columns of the CSV and the test group that is
            // returned, so at most 26 groups exist.
            char[] NUM_ALPHABET = new char[] { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };
            string selectedGroup = null;

            int segments = 1;
            if(objData["segments"] != null) {
                segments = int.Parse(Convert.ToString(objData["segments"]));
            }

            List<Dictionary<string, object>> weightsCSV = null;
            // A failed CSV load only logs a warning; the object is then built without a test
            // group.
            try {
                weightsCSV = Assets.getInstance().getCSVVector("weights", "weights.csv", true);
            }catch(UnityException e) {
                Debug.LogWarning("weights not loaded " + e);
            }

            if(weightsCSV != null) {
                Dictionary<string, object> weightLine = null;
                // Uses the first row whose object column equals key. Without such a row, no group
                // is chosen.
                for(int i =0; i<weightsCSV.Count; i++) {
                    if(Convert.ToString(weightsCSV[i]["object"]) == key) {
                        weightLine = weightsCSV[i];
                        break;
                    }
                }

                if(weightLine != null) {
                    List<int> weights = new List<int>();
                    int weightTotal = 0;
                    // Builds running totals over columns A to Z, with missing or empty columns
                    // counting as 0. Weights A=2, B=0, C=3 give 2, 2, 5, 5 and so on.
                    for(int i=0; i<NUM_ALPHABET.Length; i++) {
                        int weight = 0;
                        object weightValue;
                        if(weightLine.TryGetValue(NUM_ALPHABET[i].ToString(), out weightValue) && !string.IsNullOrEmpty(Convert.ToString(weightValue))) {
                            weight = int.Parse(Convert.ToString(weightValue));
                        }

                        weightTotal += weight;
                        weights.Add(weightTotal);
                    }

                    int randomInt = 0;

                    // Picks the first letter whose running total exceeds randomInt. When every
                    // weight is zero, no total does and selectedGroup stays null.
                    for(int i=0; i<weights.Count; i++) {
                        if(randomInt < weights[i]) {
                            selectedGroup = NUM_ALPHABET[i].ToString();
                            break;
                        }
                    }
                }
            }

            Dictionary<string,object> opengraph = new Dictionary<string,object>();
            // The type key must exist in the entry; a present but null value is reported and
            // yields null.
            if(objData["type"] == null) {  
                Debug.LogWarning(key + " type field is null");
                return null;
            }
            int type = getType(Convert.ToString(objData["type"]));

            // Both rows come from the same index, so field i and its required flag line up in the
            // loop below.
            string[] SAVED_VALID_FIELDS = VALID_FIELDS[type];
            bool[] SAVED_REQUIRED_FIELDS = REQUIRED_FIELDS[type];

            for(int i=0; i<SAVED_VALID_FIELDS.Length; i++) {
                string field = SAVED_VALID_FIELDS[i];
                opengraph[field] = getObjectField(objData, field, selectedGroup);
                // A missing required field aborts the whole object, while a missing optional one
                // becomes an empty string, so callers never find null among the type's fields.
                if(opengraph[field] == null && SAVED_REQUIRED_FIELDS[i]) {
                    Debug.LogWarning(key + " object field " + field + "is null, cant create object");
                    return null;
                }

                if(opengraph[field] == null) {
                    opengraph[field] = string.Empty;
                }
            }

            // Stored alongside the fields so a RequestItem can carry the group and the key.
            // testgroup is null when no group was chosen.
            opengraph["testgroup"] = selectedGroup;
            opengraph["key"] = key;

            return opengraph;
        }

        /// <summary>
        /// Builds a RequestItem from the object's request fields, reading them by position in the
        /// request row: 1 is title, 2 description, 3 subtype, 4 game_object_id and 5 quantity.
        /// game_object_id and quantity must parse as integers.
        /// </summary>
        public RequestItem getRequest(string key, Dictionary<string, object> _params=null) {
            Dictionary<string, object> fields = getObject(key, _params);
            if(fields == null) {
                return null;
            }
            RequestItem request = new RequestItem();
            request.setMessage(Convert.ToString(fields[VALID_FIELDS[OBJECT_TYPE_REQUEST][2]]));
            request.setObjectId(int.Parse(Convert.ToString(fields[VALID_FIELDS[OBJECT_TYPE_REQUEST][4]])));
            request.setObjectQuantity(int.Parse(Convert.ToString(fields[VALID_FIELDS[OBJECT_TYPE_REQUEST][5]])));
            request.setWindowTitle(Convert.ToString(fields[VALID_FIELDS[OBJECT_TYPE_REQUEST][1]]));

            // The key and test group come from the entries that getObject adds after the type's
            // fields.
            request.setOpenGraphKey(Convert.ToString(fields["key"]));
            request.setTestGroup(Convert.ToString(fields["testgroup"]));

            // Only the four listed subtypes are accepted; any other value discards the item and
            // returns null.
            switch(Convert.ToString(fields[VALID_FIELDS[OBJECT_TYPE_REQUEST][3]])) {
                case "invite":
                    request.setType(RequestItem.TYPE_INVITE);
                    break;
                case "gift":
                    request.setType(RequestItem.TYPE_GIFT);
                    break;
                case "request":
                    request.setType(RequestItem.TYPE_REQUEST);
                    break;
                case "response":
                    request.setType(RequestItem.TYPE_RESPONSE);
                    break;
                default:
                    Debug.LogWarning("request subtype " + fields["subtype"] + " is not valid, returning");
                    return null;
            }
            return request;
        }

        /// <summary>
        /// Posts an Open Graph action for the object named by openGraphKey, whose first letter
        /// picks the object type.
        /// </summary>
        public void publish(string openGraphKey, string action, string[] objs = null, Dictionary<string, string> parameters = null) {
            string objType = string.Empty;

            //calculate obj type from key
            switch(openGraphKey.ToCharArray()[0]) {
                // Keys starting with 'c' are levels when they contain "campaign" and zones
                // otherwise. 'b' means ball, and any other first letter leaves objType empty, so
                // nothing is posted.
                case 'c':
                    if(openGraphKey.Contains("campaign")) {
                        objType = "level";
                    } else {
                        objType = "zone";
                    }
                    break;
                case 'b':
                    objType = "ball";
                    break;
            }

            if(objType.Length == 0) {
                Debug.LogWarning("Couldnt find object type");
                return;
            }

            // %3F and %3D are an escaped '?' and '=', so the object URL hostURL + "opengraph?id="
            // + key travels as one query value. Action "throw" with key "ball_red" yields
            // /me/evilisland:throw?ball=, then the escaped hostURL, then
            // opengraph%3Fid%3Dball_red.
            string call = "/me/" + domain + ":" + action + "?" + objType + "=" + WWW.EscapeURL(hostURL) + "opengraph%3Fid%3D" + WWW.EscapeURL(openGraphKey);

            Debug.Log("--- publishing open graph ---");
            Debug.Log("app: " + domain);
            Debug.Log("obj type: " + objType);
            Debug.Log("'obj key: " + openGraphKey);
            Debug.Log("obj action: " + action);

            Debug.Log("call: " + call);
            Debug.Log("-------------------------------");

            // The parameters are passed along with the built path as given.
            FacebookConnect.getInstance().facebookAPICall(call, parameters);
        }

        /// <summary>
        /// Sends the given parameters to the player's scores path without checking them.
        /// </summary>
        public void publishScore(Dictionary<string, string> parameters) {
            FacebookConnect.getInstance().facebookAPICall("/me/scores/", parameters);
        }



    }
}
