/*
 * Instantiates the GameManager prefab from Resources once per run and keeps it across scenes, then
 * removes its own object in Start. The static flag is set even if the prefab is missing, so the
 * load is not retried.
 */
using UnityEngine;

public class ManagersInitializator : MonoBehaviour {

	void Awake()
	{
		if (!_initialized) {
			GameObject managers = Resources.Load<GameObject> ("GameManager");

			if (managers != null) {
                GameObject manager = Instantiate (managers, new Vector3(0f,0f,-5f), Quaternion.identity) as GameObject;
                manager.name = "GameManager";
                DontDestroyOnLoad(manager);
			}

			_initialized = true;
		}
	}

	void Start()
	{
		Destroy (gameObject);
	}

	private static bool _initialized = false;
}
