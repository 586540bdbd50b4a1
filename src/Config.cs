/*
 * Loads a JSON client config keyed by Application.version into the static Data and sets the static
 * Ready flag. Load tries the PlayerPrefs cache first and falls back to the Resources/config asset.
 * It then always fetches the online copy, which replaces Data and is cached on success. A failed
 * download or parse retries Load after 5 seconds until the retry budget runs out.
 * DontDestroyOnLoad keeps the object, and its retries, alive across scene loads.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Linq;


namespace Oblerio
{
	public class Config : MonoBehaviour
	{
		public static bool Ready = false;
		private const string PREFS_KEY = "settings.config";

		public string CunfigUrl = "https://config-api.example/api/1/config/client.json";
		public static JSONClass Data = null;

		/// <summary>
		/// Each Load call spends one unit, so at most five attempts start, counting the first one
		/// from Awake.
		/// </summary>
		int load_retry_count = 5;

		void Awake()
		{
			DontDestroyOnLoad (gameObject);
			StartCoroutine (Load ());
		}


		IEnumerator Load()
		{
			if (load_retry_count == 0) {
				yield break;
			}

			load_retry_count--;

			// A cache hit skips the bundled file, but the online fetch still runs and can
			// overwrite Data.
			if (!LoadFromPlayerPrefs ()) {
				LoadFromResources ();
			}
			yield return LoadFromOnline ();
		}

		//Загрузка из ПлэйерПрефсов, быстрый старт
		bool LoadFromPlayerPrefs()
		{
			if (!PlayerPrefs.HasKey (PREFS_KEY)) 
			{
				Debug.LogError (PREFS_KEY + " NOT FOUND IN PlayerPrefs");
				return false;
			}

			try
			{
				var data = (JSONClass)JSON.Parse(PlayerPrefs.GetString(PREFS_KEY));
				if (data.Dict.ContainsKey (Application.version)) 
				{
					Data = data[Application.version].AsObject;
					Ready = true;

					Debug.Log ("SUCCESS load CONFIG for " + Application.version + " from PlayerPrefs");
					return true;
				}
				else 
				{
					Debug.LogError (Application.version + " NOT FOUND IN PlayerPrefs");
				}
			}
			catch(System.Exception err)
			{
				Debug.LogError("Fail to load CONFIG from PlayerPrefs: " + err.ToString());
			}
			// Reached on a missing version or a parse error. The bad cache entry is deleted so
			// later runs skip it.
			PlayerPrefs.DeleteKey (PREFS_KEY);
			PlayerPrefs.Save ();

			return false;
		}

		//Загрузка из ресурсов, для разработки так как нет подключения всегда
		void LoadFromResources()
		{
			var resource = Resources.Load ("config") as TextAsset;
			var data = (JSONClass)JSON.Parse (resource.text);
			if (data.Dict.ContainsKey (Application.version)) 
			{
				Data = data[Application.version].AsObject; 
				Ready = true;

				Debug.Log ("SUCCESS load CONFIG for " + Application.version + " from Resources/config.json");
			}
			else {
				Debug.LogError (Application.version + " NOT FOUND IN Resources/config.json");
			}
		}

		//Записываем в плэйер префсы для быстрого старта в дальнейшем
		IEnumerator LoadFromOnline()
		{
			WWW www = new WWW(CunfigUrl);			
			yield return www;

			//Если ошибка, пробуем снова через 5 секунд
			if (!string.IsNullOrEmpty (www.error)) 
			{
				Debug.Log("[Donwload config ERROR]\n" + www.error);
				yield return new WaitForSeconds (5);
				// A fresh Load spends another retry and reruns the cache and bundled loads before
				// fetching again.
				StartCoroutine (Load ());

			} else 
			{
				//Пробуем парсить
				try
				{
					var data = (JSONClass)JSON.Parse(www.text);
					if (data.Dict.ContainsKey (Application.version)) 
					{
						Data = data [Application.version].AsObject;	
						Ready = true;

						Debug.Log ("SUCCESS load CONFIG for " + Application.version + " from " + CunfigUrl);

						PlayerPrefs.SetString (PREFS_KEY, www.text);
						PlayerPrefs.Save ();
					}
					else 
					{
						Debug.LogError (Application.version + " NOT FOUND IN " + CunfigUrl);
					}
				}
				catch(System.Exception err)
				{
					Debug.LogError("[ERROR] Config.LoadFromOnline: " + err.ToString()+"\n"+www.text);
				}

				//Не смогли распеарсить конфиг, пробуем снова через какое-то время
				if (!Ready) {
					yield return new WaitForSeconds (5);
					StartCoroutine (Load ());
				}
			}
		}
	}
}
