/*
 * Watches the distance between the bodies Korona and Kor every frame and shows a surface object
 * under Korona's scaled-space transform while they are closer than a threshold, turning it to face
 * from Kor toward Korona. Each time it becomes visible, a pass counter goes up. Once the counter
 * is above 4 and the bodies come within a tighter distance, a nova object under Kor is activated
 * and grown. Start finds the bodies, the nova and its particle materials; LateUpdate drives
 * visibility, counting and growth; SetNovaRadius scales the nova and fades its colour. OnSave and
 * OnLoad keep the counter, the expansion flag and the radius in the save.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVSATO
{
    /// <summary>
    /// The module is added to every game and runs in the flight, space centre and tracking station
    /// scenes.
    /// </summary>
    [KSPScenario(ScenarioCreationOptions.AddToAllGames, new GameScenes[] { GameScenes.FLIGHT, GameScenes.SPACECENTER, GameScenes.TRACKSTATION })]
    public class SkinToggler : ScenarioModule
    {
        // Distance below which the surface object is shown, in the units of the bodies' positions;
        // the nova also needs the smaller limit of 1.5e10.
        private const double CloseThreshold = 1.6e10;
        private CelestialBody korona;
        private CelestialBody kor;
        private GameObject skin;
        private bool isExpanding = false;
        private GameObject nova;
        private float currentRadius = 1f;
        private float initialRadius = 1f;
        // Upper stop for the radius. At the starting speed of 2, the radius when ratio reaches 1
        // (after 4e6 of summed deltaTime) is only about 8e6, so the colour ratio ends expansion
        // first.
        private float maxRadius = 1e17f;
        private float currentSpeed;
        private float initialSpeed = 2f;
        private int passCount = 0;  // ĐẾM Ở ĐÂY
        // True only when OnLoad parsed a stored count, which stops Start from replacing it.
        private bool passCountLoaded = false;
        // Holds each child's renderer in turn while Start collects materials.
        private ParticleSystemRenderer renderer = null; 
        // Materials whose colour SetNovaRadius sets on each frame of expansion.
        private List<Material> particleMaterials;
        
        // Sum of TimeWarp.deltaTime since the last trigger. It is not saved, so after a load the
        // colour ramp starts again from white while the radius carries on.
        private float expandLevel = 0f;
        // Progress of the colour fade, equal to expandLevel / 4e6. SetNovaRadius writes it, and
        // LateUpdate reads it to end expansion at 1.
        private float ratio;

        void Start()
        {
            // Keeps this object across scene loads.
            DontDestroyOnLoad(gameObject);
            particleMaterials = new List<Material>();

            korona = FlightGlobals.GetBodyByName("Korona");
            kor = FlightGlobals.GetBodyByName("Kor");

            if (korona == null || kor == null)
            {
                Debug.LogError("[SkinToggler] Could not find Korona or Kor bodies!");
                // Destroy removes only this component and not before the frame ends, so the rest
                // of Start still runs.
                Destroy(this);
            }
            else
            {
                Debug.LogError("[SkinToggler] Initialized for Korona-Kor distance toggle.");
            }

            if (kor == null)
            {
                Debug.LogError("[YourMod] Kor not found!");
            }
            else
            {
                // The nova is searched for depth-first under the transform named Kor in scaled
                // space.
                Transform korTransform = ScaledSpace.Instance != null ? ScaledSpace.Instance.transform.Find("Kor") : null;

                if (korTransform != null)
                {
                    Transform novaTransform = FindRecursive(korTransform, "Nova(Clone)");
                    if (novaTransform != null)
                    {
                        nova = novaTransform.gameObject;

                        Debug.LogError("[myown] Nova found under kor");
                    }
                    else
                    {
                        Debug.LogError("[SkinToggler] Nova(Clone) not found under Kor!");
                    }
                }
                else
                {
                    Debug.LogError("[SkinToggler] Kor not found in ScaledSpace!");
                }

                if (nova != null)
                {
                    // Only direct children of the nova are checked; a child without a
                    // ParticleSystemRenderer adds no material.
                    foreach (Transform child in nova.transform)
                    {
                        renderer = child.gameObject.GetComponent<ParticleSystemRenderer>();
                        if (renderer == null)
                        {
                            Debug.LogError("[YourMod] massive errrrrror");
                            continue;
                        }
                        // Reading renderer.material gives that renderer its own material instance,
                        // so later colour changes affect only these renderers.
                        particleMaterials.Add(renderer.material);
                    }

                    Debug.LogError(" a nova scale: " + nova.transform.localScale.x);
                    Debug.LogError(" a nova child scale: " + nova.transform.GetChild(0).transform.localScale.x);
                    // With the scale reset, the size comes only from SetNovaRadius once expansion
                    // runs.
                    nova.transform.localScale = new Vector3(1f, 1f, 1f);
                    // A nova restored mid-expansion from a save is shown again.
                    if (isExpanding) nova.SetActive(true);
                }
            }
            // A new game's count of zero becomes 4 here, so its first counted approach reaches 5 and
            // meets the trigger count. A count loaded from a save is kept.
            if (passCount == 0 && !passCountLoaded) passCount = 4;
        }
        void LateUpdate()
        {
            Debug.LogError("time: " + Planetarium.GetUniversalTime());
            if (korona != null && kor != null)
            {
                // UNIVERSAL TIME - Tính khoảng cách
                double distance = Vector3d.Distance(korona.position, kor.position);

                // TÌM SKIN CELESTIAL BODY CLONE
                if (skin == null)
                {
                    // Until the object is found, the search under Korona's scaled-space transform
                    // is repeated every frame.
                    Transform koronaTransform = ScaledSpace.Instance != null ? ScaledSpace.Instance.transform.Find("Korona") : null;
                    if (koronaTransform != null)
                    {
                        Transform skinTransform = FindRecursive(koronaTransform, "koronasurface(Clone)");
                        if (skinTransform != null)
                        {
                            skin = skinTransform.gameObject;
                        }
                        else
                        {
                            Debug.LogError("[SkinToggler] MatterStream(Clone) not found under Kor!");
                        }
                    }
                    else
                    {
                        Debug.LogError("[SkinToggler] Kor not found in ScaledSpace!");
                    }
                }

                if (skin != null)
                {
                    bool shouldShow = distance < CloseThreshold;

                    // Acting only on a change makes the counter rise once per approach: when the
                    // distance first drops below the threshold, and not again until the object has
                    // been hidden.
                    if (skin.activeSelf != shouldShow)
                    {
                        skin.SetActive(shouldShow);
                        Debug.LogError($"[SkinToggler] Stream toggled: {(shouldShow ? "Visible" : "Hidden")}");

                        // ĐẾM SỐ LẦN HIỆN
                        if (shouldShow)
                        {
                            passCount++;
                        }
                    }

                    // CHỈ ORIENT KHI MẮT
                    if (shouldShow)
                    {
                        // The direction points from Kor to Korona, so the object's forward axis
                        // faces Korona.
                        Vector3d direction = korona.position - kor.position;
                        skin.transform.rotation = Quaternion.LookRotation(direction.normalized);
                        Debug.LogError("[SkinToggler] Stream oriented towards Korona.");
                        Debug.LogError("[SkinToggler] distance: " + distance + "   passCount: " + passCount);
                        // NOVA TRIGGER
                        if (distance < 1.5e10 && passCount > 4)
                        {
                            // Example: in a new game the count starts at 4 and the first approach
                            // makes it 5. Once the distance also falls under 1.5e10, the nova
                            // fires and the count restarts from 0, so five more approaches are
                            // needed.
                            passCount = 0; // ĐẾM Ở ĐÂY
                            Debug.LogError("[SkinToggler] Nova Trigger attempted.");
                            // Clearing the flag first makes TriggerNova reset radius and speed
                            // even while a nova is still growing.
                            isExpanding = false;
                            TriggerNova();
                        }
                    }
                }
            }
            // EXPAND NOVA
            if (isExpanding && nova != null)
            {
                Debug.LogError("[SkinToggler] TimeWarp.deltaTime: " + TimeWarp.deltaTime);
                // With speed 2 and a deltaTime of 0.02, the radius grows by 0.04 this frame.
                currentRadius += currentSpeed*TimeWarp.deltaTime;
                SetNovaRadius(currentRadius);

                // ratio reaches 1 once expandLevel has summed to 4e6, the same point where alpha
                // reaches zero.
                if (currentRadius >= maxRadius || ratio >= 1f)
                {
                    Debug.LogError("[SkinToggler] stoped expanding: " + currentSpeed);
                    currentRadius = maxRadius;
                    isExpanding = false;
                    nova.SetActive(false);
                }
            }
        }

        // Depth-first search that checks the given transform itself before its children and
        // returns the first match, or null.
        private Transform FindRecursive(Transform parent, string name)
        {
            if (parent.name == name)
            {
                return parent;
            }
            foreach (Transform child in parent)
            {
                Transform result = FindRecursive(child, name);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        // The nova root is scaled to 100 times the radius and each direct child to 10 times; for
        // example, a radius of 5 gives 500 and 50.
        private void SetNovaRadius(float value)
        {
            expandLevel += TimeWarp.deltaTime;

            float baseRadius = value * 10f;
            nova.transform.localScale = new Vector3(baseRadius * 10f, baseRadius * 10f, baseRadius * 10f);

            ratio = expandLevel / 4e6f;
            // Alpha falls with the square root of progress: a ratio of 0.25 gives 0.5, and a ratio
            // of 1 gives 0.
            float alfa = 1f - Mathf.Sqrt(ratio);
            
            float red, green, blue;
            // Five linear bands of width 0.2 take the colour from white, through (0.4, 0.2, 0.1)
            // at 0.2 and (0.15, 0, 0) at 0.4, down to black at 1. Each band starts where the
            // previous one ends, so the ramp has no jumps. For a ratio of 0.3, the second band
            // gives red 0.275, green 0.1 and blue 0.05.
            if (ratio <= 0.2f)
            {
                red = 1.0f - 0.6f * (ratio / 0.2f);
                green = 1.0f - 0.8f * (ratio / 0.2f);
                blue = 1.0f - 0.9f * (ratio / 0.2f);
            }
            else if (ratio <= 0.4f)
            {
                red = 0.4f - 0.25f * ((ratio - 0.2f) / 0.2f);
                green = 0.2f - 0.2f * ((ratio - 0.2f) / 0.2f);
                blue = 0.1f - 0.1f * ((ratio - 0.2f) / 0.2f);
            }
            else if (ratio <= 0.6f)
            {
                red = 0.15f - 0.05f * ((ratio - 0.4f) / 0.2f);
                green = 0.0f;
                blue = 0.0f;
            }
            else if (ratio <= 0.8f)
            {
                red = 0.1f - 0.05f * ((ratio - 0.6f) / 0.2f);
                green = 0.0f;
                blue = 0.0f;
            }
            else
            {
                red = 0.05f - 0.05f * ((ratio - 0.8f) / 0.2f);
                green = 0.0f;
                blue = 0.0f;
            }
            Color color = new Color(red, green, blue, alfa);

            foreach (Material mat in particleMaterials)
            {
                mat.color = color;
            }
            foreach (Transform child in nova.transform)
            {
                GameObject childObj = child.gameObject;
                Debug.LogError("child scale: " + childObj.transform.localScale.x);
                childObj.transform.localScale = new Vector3(baseRadius, baseRadius, baseRadius);
                Debug.LogError("child scale: " + childObj.transform.localScale.x);
                Debug.LogError("Found child: " + childObj.name);         
            }
            Debug.LogError("nova scale: " + nova.transform.localScale.x);
        }
        // Does nothing without a nova. The colour progress always restarts, but radius and speed
        // reset only when no expansion is running.
        public void TriggerNova()
        {
            if (nova == null) return;
            nova.SetActive(true);
            expandLevel = 0f;
            if (!isExpanding)
            {
                currentRadius = initialRadius;
                currentSpeed = initialSpeed;
                isExpanding = true;
                Debug.LogError("[YourMod] Nova triggered!");
            }
        }
        // Tries Transform.Find at each level first, then recurses into every child in order;
        // returns null for a null parent or when nothing matches.
        private GameObject FindChildByName(GameObject parent, string name)
        {
            if (parent == null) return null;

            Transform child = parent.transform.Find(name);
            if (child != null)
            {
                return child.gameObject;
            }

            for (int i = 0; i < parent.transform.childCount; i++)
            {
                GameObject result = FindChildByName(parent.transform.GetChild(i).gameObject, name);
                if (result != null) return result;
            }

            return null;
        }
    
        // The radius is written with four decimals; the speed and the colour progress are not
        // saved.
        public override void OnSave(ConfigNode node)
        {
            node.SetValue("passCount", passCount.ToString(), true);
            node.SetValue("isExpanding", isExpanding.ToString(), true);
            node.SetValue("currentRadius", currentRadius.ToString("F4"), true);
            
            Debug.Log("[SkinToggler] Saved - passCount = " + passCount);
        }
        
        public override void OnLoad(ConfigNode node)
        {
            if (node.HasValue("passCount"))
                passCountLoaded = int.TryParse(node.GetValue("passCount"), out passCount);
            if (node.HasValue("isExpanding"))
                bool.TryParse(node.GetValue("isExpanding"), out isExpanding);
            if (node.HasValue("currentRadius"))
                float.TryParse(node.GetValue("currentRadius"), out currentRadius);
            // The speed is not saved, so a restored expansion goes on at the starting speed.
            currentSpeed = initialSpeed;
                
            Debug.Log("[SkinToggler] Loaded - passCount = " + passCount);
        }
    }
}
