/*
 * Holds one app request with its sender, message and game payload, and converts the payload to and
 * from a small binary blob carried as Base64. Items built locally through the setters, as
 * getRequest does, are encoded anew on each getEncodedData call. Items filled by parseResponse or
 * parseRequestResponse are marked remote and keep the bytes they received, decoded once into type,
 * object id, quantity, test group and Open Graph key. The blob starts with 0xFF 0xEE, two version
 * bytes, the type byte and two 32-bit values. When the minor version is above zero, two strings
 * follow.
 */
namespace library.social {
    using System;
    using System.IO;
    using UnityEngine;
    using Facebook.Unity;
    using System.Collections.Generic;
    using library.data;

    public class RequestItem {
        /// <summary>
        /// These values are what the payload's type byte carries and what getTypeName maps to
        /// names.
        /// </summary>
        public const int TYPE_INVITE = 0;
        public const int TYPE_GIFT = 1;
        public const int TYPE_REQUEST = 2;
        public const int TYPE_RESPONSE = 3;
        public const int TYPE_APP = 4;

        /// <summary>
        /// Written into every encoded header. A minor version of 1 tells decodeData to read the two
        /// strings.
        /// </summary>
        private int VERSION_MAJOR = 1;
        private int VERSION_MINOR = 1;

        private string id;
        private int type;
        private byte[] data;
        private string message;
        private string senderFbid;
        private string senderId;
        private string senderName;
        private string senderPhotoUrl;
        /// <summary>
        /// Set by both parse methods and never cleared. Once it is true, getEncodedData returns the
        /// received bytes instead of re-encoding the fields.
        /// </summary>
        private bool isRemote;

        private string windowTitle;

        //open graph
        private string testGroup;
        private string openGraphKey;
        /// <summary>
        /// Only set through setOpenGraphId; getAction treats its absence as an ask-for action.
        /// </summary>
        private string openGraphId;

        private int objId;
        private int objQuant;

        /// <summary>
        /// New items default to invite until setType or a decoded payload changes the type.
        /// </summary>
        public RequestItem() {
            type = TYPE_INVITE;
        }

        /// <summary>
        /// Fills the item from a response in which request_id, from_fbid, from_uid, from_name,
        /// from_photo_url, type, message and data must all exist, and type must parse as an
        /// integer. Unlike parseRequestResponse, this method does not catch failures.
        /// </summary>
        public void parseResponse(Dictionary<string, object> data) {
            isRemote = true;

            foreach(var item in data) {
                Debug.Log("DATA: " + item.Key);
            }

            id = Convert.ToString(data["request_id"]);
            senderFbid = Convert.ToString(data["from_fbid"]);
            senderId = Convert.ToString(data["from_uid"]);
            senderName = Convert.ToString(data["from_name"]);
            senderPhotoUrl = Convert.ToString(data["from_photo_url"]);
            type = int.Parse(Convert.ToString(data["type"]));
            message = Convert.ToString(data["message"]);

            if(data["data"] != null) {
                Debug.Log("raw data: " + data["data"]);
                // Base64 text can arrive with its '+' characters turned into spaces by form-style
                // URL decoding; restoring them lets FromBase64String accept the text.
                string graphString = Convert.ToString(data["data"]);

                //dirty fix
                graphString = graphString.Replace(' ', '+');
                Debug.Log("Updated String: " + graphString);

                this.data = Convert.FromBase64String(graphString);
                decodeData();
            }

            print();
        }

        /// <summary>
        /// Reads a Graph request object in which only id is required. The sender is read from "to"
        /// and then from "from", so when both exist the "from" values win. senderId is not set
        /// here, and any exception is logged, keeping the fields already read.
        /// </summary>
        public void parseRequestResponse(Dictionary<string, object> data) {
            try {
                isRemote = true;

                id = Convert.ToString(data["id"]);
                if(data.ContainsKey("to")) {
                    Dictionary<string, object> sender = (Dictionary<string, object>)data["to"];
                    senderFbid = Convert.ToString(sender["id"]);
                    senderName = Convert.ToString(sender["name"]);
                }

                if(data.ContainsKey("from")) {
                    Dictionary<string, object> sender = (Dictionary<string, object>)data["from"];
                    senderFbid = Convert.ToString(sender["id"]);
                    senderName = Convert.ToString(sender["name"]);
                }
                if(data.ContainsKey("message")) {
                    message = Convert.ToString(data["message"]);
                } else {
                    message = string.Empty;
                }

                if(data.ContainsKey("data") && data["data"] != null) {
                    Debug.Log("raw data: " + data["data"]);
                    string graphString = Convert.ToString(data["data"]);

                    //dirty fix
                    graphString = graphString.Replace(' ', '+');
                    Debug.Log("Updated String: " + graphString);

                    this.data = Convert.FromBase64String(graphString);
                    decodeData();
                }

                print();
            } catch(Exception e) {
                Debug.Log("Invaild Response, Error: " + e);
            }
        }

        /// <summary>
        /// Decodes the stored bytes into type, objId, objQuant and, when the minor version is above
        /// zero, testGroup and openGraphKey. With minor version 0, those two fields keep their
        /// previous values.
        /// </summary>
        private void decodeData() {
            if(data == null) {
                return;
            }
            MemoryStream ms = new MemoryStream(data);
            EndianReader er = new EndianReader(ms, BitConverter.IsLittleEndian);

            //header
            int se = er.ReadByte() & 0xFF;
            int ee = er.ReadByte() & 0xFF;

            // Blobs with the 0xFF 0xEE header use the versioned layout; anything else is retried
            // from the start as a bare type byte followed by two 32-bit values.
            if(se == 0xFF && ee == 0xEE) {
                int majorVersion = er.ReadByte();
                Debug.Log("MajorVersion: " + majorVersion);
                int minorVersion = er.ReadByte();

                type = er.ReadByte();
                objId = er.ReadInt32();
                objQuant = er.ReadInt32();

                if(minorVersion > 0) {
                    testGroup = er.ReadString();

                    // Empty strings become null, undoing encodeData's writing of null as empty, so
                    // a null group or key survives a round trip.
                    if(testGroup == string.Empty) {
                        testGroup = null;
                    }

                    openGraphKey = er.ReadString();

                    if(openGraphKey == string.Empty) {
                        openGraphKey = null;
                    }
                }

            } else {
                Debug.LogWarning("unrecognized data format, attempting to decode!");
                try {
                    ms.Position = 0;
                    type = er.ReadByte();
                    objId = er.ReadInt32();
                    objQuant = er.ReadInt32();
                }
                catch(Exception e) {
                    Debug.LogWarning("data format not recognised! " + e);
                    type = TYPE_INVITE;
                    objId = 0;
                    objQuant = 0;
                }
            }
        }

        /// <summary>
        /// Writes the versioned layout from the current fields. Both strings are always written, as
        /// empty when null, so the blob takes the string-reading branch of decodeData.
        /// </summary>
        private void encodeData() {
            MemoryStream ms = new MemoryStream();
            EndianWriter ew = new EndianWriter(ms, BitConverter.IsLittleEndian);

            //header
            ew.Write((byte)0xFF);
            ew.Write((byte)0xEE);

            ew.Write((byte)VERSION_MAJOR);
            ew.Write((byte)VERSION_MINOR);

            ew.Write((byte)type);
            ew.WriteEndian(objId);
            ew.WriteEndian(objQuant);

            if(testGroup != null) {
                ew.Write(testGroup);
            } else {
                ew.Write(string.Empty);
            }

            if(openGraphKey != null) {
                ew.Write(openGraphKey);
            } else {
                ew.Write(string.Empty);
            }

            data = ms.ToArray();
        }

        /// <summary>
        /// Logs the fields; the payload bytes are only mentioned when they are null.
        /// </summary>
        public void print() {
            Debug.Log("id: " + id);
            Debug.Log("senderFbid: " + senderFbid);
            Debug.Log("senderId: " + senderId);
            Debug.Log("senderName: " + senderName);
            Debug.Log("senderPhotoUrl: " + senderPhotoUrl);
            Debug.Log("type: " + type);
            if(data == null)
                Debug.Log("data: null");
            Debug.Log("message: " + message);
            Debug.Log("objId: " + objId);
            Debug.Log("objQuant: " + objQuant);
            Debug.Log("action: " + getAction());
            Debug.Log("opengraph: " + openGraphId);
        }

        public string getId() {
            return id;
        }

        public void setSenderFbId(string id) {
            senderFbid = id;
        }

        public string getSenderFbId() {
            return senderFbid;
        }

        public int getObjectId() {
            return objId;
        }

        public int getObjectQuantity() {
            return objQuant;
        }

        public string getSenderId() {
            return senderId;
        }

        public string getSenderName() {
            return senderName;
        }

        public string getSenderPhotoUrl() {
            return senderPhotoUrl;
        }

        public int getType() {
            return type;
        }

        /// <summary>
        /// Any value outside the five constants, which a decoded type byte or setType can supply,
        /// yields "unknown".
        /// </summary>
        public string getTypeName() {
            switch(type) {
                case TYPE_INVITE:
                    return "invite";
                case TYPE_GIFT:
                    return "gift";
                case TYPE_REQUEST:
                    return "request";
                case TYPE_RESPONSE:
                    return "response";
                case TYPE_APP:
                    return "app";
                default:
                    return "unknown";
            }
        }

        public string getWindowTitle() {
            return windowTitle;
        }

        public string getMessage() {
            return message;
        }

        /// <summary>
        /// Local items re-encode from the current fields on every call, so the setters must run
        /// first. Remote items return the received bytes, or null if the response carried none.
        /// </summary>
        public string getEncodedData() {
            if(!isRemote) {
                encodeData();
            }

            if(data == null)
                return null;
            return Convert.ToBase64String(data);
        }

        public string getTestGroup() {
            return testGroup;
        }

        public string getOpenGraphKey() {
            return openGraphKey;
        }

        /// <summary>
        /// Without an Open Graph id, the action is always ASKFOR. With one, gifts and responses are
        /// SEND and every other type is ASKFOR.
        /// </summary>
        public OGActionType getAction() {
            if(openGraphId == null) {
                return OGActionType.ASKFOR;
            } else if(type == TYPE_GIFT) {
                return OGActionType.SEND;
            } else if(type == TYPE_RESPONSE) {
                return OGActionType.SEND;
            } else if(type == TYPE_REQUEST) {
                return OGActionType.ASKFOR;
            }

            return OGActionType.ASKFOR;
        }

        public void setOpenGraphId(string id) {
            openGraphId = id;
        }

        public string getOpenGrapId() {
            return openGraphId;
        }

        public void setTestGroup(string testGroup) {
            this.testGroup = testGroup;
        }

        public void setOpenGraphKey(string openGraphKey) {
            this.openGraphKey = openGraphKey;
        }

        public void setWindowTitle(string windowTitle) {
            this.windowTitle = windowTitle;
        }

        public void setMessage(string message) {
            this.message = message;
        }

        public void setObjectId(int objId) {
            this.objId = objId;
        }

        public void setObjectQuantity(int objQuant) {
            this.objQuant = objQuant;
        }

        public void setType(int type) {
            this.type = type;
        }
    }
}
