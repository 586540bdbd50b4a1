/*
 * ServerApi is a persistent singleton that posts queued JSON requests to the server one at a time.
 * AddRequest enqueues a request and starts a sender coroutine if none is running. The sender posts
 * each request's data to its url together with install and build details, and retries every five
 * seconds until the post succeeds, so order is kept. The install key is a random GUID made on
 * first run and kept in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Oblerio
{
    [DisallowMultipleComponent]
    public class ServerApi : MonoBehaviour
    {
        public static ServerApi Instance;

        public string ApiPath = "https://game-api.example/api/1";

        bool no_connection = false;
        string install_key = string.Empty;

        public Queue<SimpleJSON.JSONClass> request_quene;
        private Coroutine coroutine;
        private WaitForSeconds request_retry_wait;

        private AnalyticsApi analytics;
        /// <summary>
        /// This is only ever false, so every post reports env as prod.
        /// </summary>
        private bool dev = false;


        void Awake()
        {
            // A second copy destroys its own object, so only the first one survives scene loads.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);
            Instance = this;

            request_quene = new Queue<SimpleJSON.JSONClass>();
            request_retry_wait = new WaitForSeconds(5);

            analytics = GetComponent<AnalyticsApi>();

            read_install_key();
        }

        void read_install_key()
        {
            install_key = PlayerPrefs.GetString("app.install.key");
            if (string.IsNullOrEmpty(install_key))
            {
                install_key = Guid.NewGuid().ToString();
                PlayerPrefs.SetString("app.install.key", install_key);
                PlayerPrefs.Save();
            }
        }


        public void AddRequest(SimpleJSON.JSONClass req)
        {
            request_quene.Enqueue(req);

            // Skipped while a sender is running; that sender drains the queue, including this
            // request.
            if (Instance.coroutine == null && enabled)
            {
                Instance.coroutine = Instance.StartCoroutine(Instance.send_requests());
            }
        }

        IEnumerator send_requests()
        {
            // Waiting one frame lets requests added in the same frame join this pass.
            yield return null;

            while (request_quene.Count > 0)
            {
                SimpleJSON.JSONClass req = request_quene.Dequeue();

                WWWForm form = new WWWForm();
                form.AddField("env", dev ? "dev" : "prod");
                form.AddField("type", PlatformInfo.BuildType.ToString());
                form.AddField("platform", Application.platform.ToString());
                form.AddField("bundle", Application.bundleIdentifier);
                form.AddField("install", install_key);
                form.AddField("version", Application.version);

                form.AddField("data", req["data"].ToString());

                WWW www = new WWW(req["url"].Value, form);
                yield return www;

                // A failing request blocks the whole queue; it is resent every five seconds until
                // no error comes back.
                while (!String.IsNullOrEmpty(www.error))
                {
                    yield return request_retry_wait;

                    www = new WWW(req["url"].Value, form);
                    yield return www;
                }
            }

            // Cleared so that the next AddRequest starts a new sender.
            coroutine = null;
        }

    }

    /// <summary>
    /// Adds no members of its own.
    /// </summary>
    public class ServerApiSpawner : StaticPrefabSpawner<ServerApi>
    { }
}
