/*
 * Holds open graph settings in a lazily made shared instance and forwards score and action
 * publishing to GraphObjectFactory's shared instance, logging values through Unity's Debug.Log.
 */
using System;
using System.Collections.Generic;
using library.social;
using UnityEngine;

namespace library.util
{
    public class GameActions
    {
        private static GameActions instance;
        private string ogUrlPrefix;
        private string ogAppNamespace;

        public GameActions()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards; objects
        /// built with the public constructor do not share its fields.
        /// </summary>
        public static GameActions getInstance()
        {
            if (instance == null)
            {
                instance = new GameActions();
            }
            return instance;
        }

        public void setOpenGraphUrl(string ogUrlPrefix)
        {
            this.ogUrlPrefix = ogUrlPrefix;
            Debug.Log(this.ogUrlPrefix);
        }

        public void setAppNamespace(string ogAppNamespace)
        {
            this.ogAppNamespace = ogAppNamespace;
            Debug.Log(this.ogAppNamespace);
        }

        public void publishScore(int score,String leaderboard=null)
        {

            
            // The score is sent as its decimal string under the key "score", the dictionary's only
            // entry.
            Dictionary<string, string> paramsDict = new Dictionary<string, string>() { { "score", score.ToString() } };
            Debug.Log("PUBLISH SCORE: " + score.ToString());
            GraphObjectFactory.getInstance().publishScore(paramsDict);
        }

        public void publishAchievementProgress(String achievement,int progress)
        {
        }

        public void publishAchievementComplete(String achievement)
        {
        }


        public void publishAction(String actionObject, String action, Dictionary<string, string> parameters=null)
        {
            // Passes null as the third argument and the caller's parameters, which may be null,
            // unchanged.
            GraphObjectFactory.getInstance().publish(actionObject, action, null, parameters);
        }
    }
}
