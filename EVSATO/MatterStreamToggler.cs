using UnityEngine;

namespace EVSATO
{
    [KSPAddon(KSPAddon.Startup.MainMenu, true)]
    public class MatterStreamToggler : MonoBehaviour
    {
        /// <summary>
        /// The comparison is strict, so exactly 16,000,000,000 m counts as far and hides the
        /// stream.
        /// </summary>
        private const double CloseThreshold = 16000000000.0; // 16 billion meters

        private CelestialBody korona;
        private CelestialBody kor;
        private GameObject stream;

        void Start()
        {
            // The addon is created once at the main menu and must survive scene loads to run in
            // flight and tracking station.
            DontDestroyOnLoad(gameObject);

            // Find the bodies
            korona = FlightGlobals.GetBodyByName("Korona");
            kor = FlightGlobals.GetBodyByName("Kor");

            if (korona == null || kor == null)
            {
                Debug.LogError("[MatterStreamToggler] Could not find Korona or Kor bodies! Retrying in Update if needed.");
            }
            else
            {
                Debug.Log("[MatterStreamToggler] Initialized for Korona-Kor distance toggle.");
            }
        }

        void LateUpdate()
        {
            if (HighLogic.LoadedScene != GameScenes.FLIGHT && HighLogic.LoadedScene != GameScenes.TRACKSTATION)
            {
                return;
            }
            Debug.Log("[MatterStreamToggler] Running in scene: " + HighLogic.LoadedScene);

            // Ensure bodies are found
            // Bodies may not exist yet at the main menu, so lookup is retried each frame and the
            // frame is skipped until both resolve.
            if (korona == null || kor == null)
            {
                korona = FlightGlobals.GetBodyByName("Korona");
                kor = FlightGlobals.GetBodyByName("Kor");

                if (korona == null || kor == null)
                {
                    Debug.LogWarning("[MatterStreamToggler] Bodies still not found; skipping frame.");
                    return;
                }

                Debug.Log("[MatterStreamToggler] Bodies found on retry.");
            }

            // Fetch time & distance
            double utc = Planetarium.GetUniversalTime();
            Debug.Log("[MatterStreamToggler] Universal Time: " + utc);

            double distance = Vector3d.Distance(korona.position, kor.position);
            Debug.Log("[MatterStreamToggler] Distance: " + distance + "m");

            // Find the stream if not already found
            // The search repeats every frame until the stream is found, and the reference is then
            // kept. If the object is destroyed, Unity's null check makes it search again.
            if (stream == null)
            {
                // Find Kor in ScaledSpace to get its transform
                Transform korT = ScaledSpace.Instance != null ? ScaledSpace.Instance.transform.Find("Kor") : null;
                if (korT != null)
                {
                    Debug.Log("[MatterStreamToggler] Kor found in ScaledSpace. Searching for stream...");

                    // Recursively find MatterStream(Clone) under Kor
                    Transform streamT = FindRecursive(korT, "MatterStream(Clone)");

                    if (streamT != null)
                    {
                        stream = streamT.gameObject;
                        Debug.Log("[MatterStreamToggler] Found MatterStream at path: " + GetHierarchyPath(streamT));
                    }
                    else
                    {
                        Debug.LogWarning("[MatterStreamToggler] MatterStream(Clone) not found under Kor! Listing top-level children for debug.");

                        // Log all direct children for debugging
                        foreach (Transform child in korT)
                        {
                            Debug.Log("[MatterStreamToggler] Child: " + child.name);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("[MatterStreamToggler] Kor not found in ScaledSpace!");
                }
            }

            // Toggle if close
            if (stream != null)
            {
                bool isClose = distance < CloseThreshold;
                // SetActive runs only when the state differs, so the toggle log fires once per
                // change instead of every frame.
                if (stream.activeSelf != isClose)
                {
                    stream.SetActive(isClose);
                    Debug.Log("[MatterStreamToggler] Stream toggled: " + (isClose ? "Visible" : "Hidden"));
                }

                // Orient towards Korona
                if (isClose)
                {
                    // The vector runs from Kor to Korona, so the stream's forward axis points at
                    // the companion. Orientation is set only while shown, and a hidden stream
                    // keeps its last rotation.
                    Vector3d direction = korona.position - kor.position;
                    stream.transform.rotation = Quaternion.LookRotation(direction.normalized);
                    Debug.Log("[MatterStreamToggler] Stream oriented towards Korona.");
                }
            }
        }

        // Helper: Recursive search for a child by name
        Transform FindRecursive(Transform parent, string name)
        {
            // Depth-first, so the first match in child order wins, including the start transform
            // itself.
            if (parent.name == name)
            {
                return parent;
            }

            foreach (Transform child in parent)
            {
                Transform found = FindRecursive(child, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        // Helper: Get full hierarchy path for logging
        string GetHierarchyPath(Transform transform)
        {
            // Walks parents up to the root, giving a path such as "Root/Kor/MatterStream(Clone)".
            string path = transform.name;
            while (transform.parent != null)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }
    }
}
