/*
 * Holds one track's editor data and loads the track. Load starts either an additive race scene or
 * a Resources prefab load, and a coroutine on Game.Get polls that load until a RaceManager exists,
 * then wires the track in and invokes the callback. LoadQualifying chains a qualifying scene onto
 * a finished race load, and the Unload methods reverse both. resourceRequest, prefab and onReady
 * are shared by these steps and are not serialized. Export writes server-side JSON, and an editor
 * action fills in the qualifying times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuaroLia;

[CreateAssetMenuAttribute(menuName = "F1/Track Data")]
public class F1TrackData : ExportableScriptableObject
{
	public enum Rating
	{
		Low,
		Medium,
		High,
	}

	public string GrandPrixName;
	public string GUID;
	public string PrefabName;
	public Sprite TrackLayout;
	[Range(1, 50)]
	public int NumberOfLaps = 10;

	[Header("Custom Scenes")]
	public string QualifyingScene;
	public string RaceScene;

	[Header("Meta Data")]
	public string LapRecord = "00:00.000";
	[Tooltip("In Meters")]
	public int TrackLength = 3337;
	public int NumberOfCorners = 10;
	[Range(0, 100)]
	public int TimeAtFullThrottle = 50;
	public Rating CornerRating = Rating.Medium;
	public Rating StraightsRating = Rating.Medium;

	[Header("Country")]
	public Sprite CountryFlag;
	public string CountryCode;
	[Tooltip("Will be displayed in the Series selection screen")]
	public string CountryDisplayName;

	public Sprite TrackSprite;
	public Sprite TrackShadowSprite;

	[NonSerialized]
	protected AsyncOperation resourceRequest;
	[NonSerialized]
	protected GameObject prefab;
	[NonSerialized]
	protected Action onReady;

	public Weather Weather;

	[Header("Qualifying lap results")]
	public float bestSoftTime;
	public float worstSoftTime;
	public float bestHardTime;
	public float worstHardTime;
	public float bestWetTime;
	public float worstWetTime;

	public bool HasScene
	{
		get
		{
			return !String.IsNullOrWhiteSpace(RaceScene); ;
		}
	}

	public bool HasQualifyingScene
	{
		get
		{
			return !String.IsNullOrWhiteSpace(QualifyingScene);
		}
	}

	public void Load (Action onReady)
	{
		// If a request is pending or a prefab is loaded, Load returns without starting anything or
		// storing the callback. Clearing resourceRequest in the Unload methods is what lets it run
		// again.
		if (resourceRequest != null || prefab != null)
		{
			return;
		}

		this.onReady = onReady;
		
		// A non-blank RaceScene takes precedence over PrefabName; otherwise the prefab is loaded
		// by name from Resources/Tracks.
		if (HasScene)
		{
			resourceRequest = SceneManager.LoadSceneAsync(RaceScene, LoadSceneMode.Additive);
		}
		else
		{
			resourceRequest = Resources.LoadAsync("Tracks/" + PrefabName);
		}
		
		Game.Get.StartCoroutine(CheckRaceLoadState());
	}

	public void LoadQualifying (Action onReady)
	{
		if (HasQualifyingScene)
		{
			// The race loads first. Its completion callback swaps in the caller's callback, starts
			// the qualifying scene additively and deactivates the RaceManager object, so both
			// scenes end up loaded.
			Load(() =>
			{
				this.onReady = onReady;
				resourceRequest = SceneManager.LoadSceneAsync(QualifyingScene, LoadSceneMode.Additive);
				RaceManager.Instance.gameObject.SetActive(false);
				Game.Get.StartCoroutine(CheckQualifyingLoadState());
			});
		}
		else
		{
			Load(onReady);
		}
	}

	IEnumerator CheckQualifyingLoadState ()
	{
		while (resourceRequest.isDone == false)
		{
			yield return null;
		}

		SceneManager.SetActiveScene(SceneManager.GetSceneByName(QualifyingScene));

		onReady?.Invoke();
	}

	IEnumerator CheckRaceLoadState ()
	{
		// Once the request has finished, each frame makes the race scene active or instantiates
		// the loaded prefab at the origin, until RaceManager reports an instance.
		while (RaceManager.HasInstance == false)
		{
			if (resourceRequest.isDone)
			{
				if (HasScene)
				{
					SceneManager.SetActiveScene(SceneManager.GetSceneByName(RaceScene));
				}
				else
				{
					prefab = (GameObject)((ResourceRequest)resourceRequest).asset;
					Instantiate(prefab, Vector3.zero, Quaternion.identity);
				}
			}

			yield return null;
		}

		// The track data is assigned before TrackSet is routed and Setup runs. The caller is
		// notified last, after analytics and the optional fake-server layout overwrite.
		RaceManager.TrackData = Game.Race.TrackData;

		EventRouter.Global.RouteEvent(F1EventCode.TrackSet);

		RaceManager.Setup();

		ZalnoviaSingleton<AnalyticsCollector>.Get.TrackLoadFinish();
		
		FakeServer.Race?.OverwriteTrackLayout(Game.Race.Track.Layout);
		
		onReady?.Invoke();
	}

	public void UnloadQualifying ()
	{
		if (HasQualifyingScene)
		{
			Scene qualifying = SceneManager.GetSceneByName(QualifyingScene);
			
			// GetSceneByName yields an invalid scene when nothing by that name is loaded, hence
			// both checks.
			if (qualifying.IsValid() && qualifying.isLoaded)
			{
				SceneManager.UnloadSceneAsync(QualifyingScene);
			}

			if (RaceManager.HasInstance)
			{
				RaceManager.Instance.gameObject.SetActive(true);
			}
		}
		
		if (HasScene)
		{
			Scene race = SceneManager.GetSceneByName(RaceScene);
			
			if (race.IsValid() && race.isLoaded)
			{
				SceneManager.SetActiveScene(SceneManager.GetSceneByName(RaceScene));
			}
		}

		resourceRequest = null;
		Resources.UnloadUnusedAssets();
	}

	public void UnloadRace ()
	{
		if (HasScene)
		{
			Scene race = SceneManager.GetSceneByName(RaceScene);

			if (race.IsValid() && race.isLoaded)
			{
				SceneManager.UnloadSceneAsync(RaceScene);
			}
		}
		else
		{
			// A prefab track has no scene to unload, so the RaceManager instance is destroyed and
			// the prefab reference is cleared, which lets Load run again.
			RaceManager.DestroyInstance();

			prefab = null;
		}
		
		resourceRequest = null;
		Resources.UnloadUnusedAssets();
	}
	
	public override void Export ()
	{
		ServerTrackData trackData = ToServerTrackData();
		string jsonTrack = JsonUtility.ToJson(trackData, true);
		// Writes pretty-printed JSON to JSON/ServerTrackData/<asset name>.json under the working
		// directory, creating the folder if needed.
		Directory.CreateDirectory($"JSON/{nameof(ServerTrackData)}");
		File.WriteAllText($"JSON/{nameof(ServerTrackData)}/{name}.json", jsonTrack);
	}
	
	public ServerTrackData ToServerTrackData ()
	{
		return new ServerTrackData
		{
			trackGuid = GUID,
			lapcount = NumberOfLaps,
			weather = Weather,
			bestSoftTime = bestSoftTime,
			worstSoftTime = worstSoftTime,
			bestHardTime = bestHardTime,
			worstHardTime = worstHardTime,
			bestWetTime = bestWetTime,
			worstWetTime = worstWetTime
		};
	}
	
	/// <summary>
	/// Editor context action that points DataService at the JSON folder and binder before running
	/// the stats runner. It then copies the averages, expecting at least six, as best/worst pairs
	/// for soft, hard and wet.
	/// </summary>
	[ContextMenu("Update Qualifying Times")]
	public void GetQualifyingTimes ()
	{
		DataService.JSONFolder = "JSON/";
		DataService.Binder = new QuaroLiaNetStandardDLLBinder();
		
		QualifyingStatsRunner runner = new QualifyingStatsRunner(name, 3);
		runner.Run();
		float[] averages = runner.GetAverageTimes();

		bestSoftTime = averages[0];
		worstSoftTime = averages[1];
		bestHardTime = averages[2];
		worstHardTime = averages[3];
		bestWetTime = averages[4];
		worstWetTime = averages[5];
	}
}
