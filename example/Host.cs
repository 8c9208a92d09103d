// Plays the game's part for the plug-in, on the stand-in in stubs/: builds the bodies and the scaled-space
// objects the plug-in looks for, creates its classes where their attributes say, hands the scenario its
// saved node on each scene change, and each frame moves time and Korona on, then runs the engine's frame.
using System;
using System.Reflection;
using UnityEngine;

namespace EVSATO.Example
{
    public class Host
    {
        // Korona goes once round Kor in this many seconds, its distance running from 1.4e10 m to 1.7e10 m.
        public const double Period = 2e6;

        public readonly CelestialBody Kor = new CelestialBody { bodyName = "Kor" };
        public readonly CelestialBody Korona = new CelestialBody { bodyName = "Korona" };
        public readonly GameObject Stream, Nova, Skin;
        public readonly ConfigNode Node = new ConfigNode();
        public SkinToggler Scenario;

        public Host()
        {
            MonoBehaviour.Live.Clear();
            FlightGlobals.Bodies.Clear();
            FlightGlobals.Bodies.Add(Kor);
            FlightGlobals.Bodies.Add(Korona);
            Planetarium.UniversalTime = 0;
            TimeWarp.deltaTime = 1e5f;
            Move();

            ScaledSpace.Instance = new GameObject("ScaledSpace").AddComponent<ScaledSpace>();
            Transform kor = Child(ScaledSpace.Instance.transform, "Kor");
            Stream = Child(kor, "MatterStream(Clone)").gameObject;
            Nova = Child(kor, "Nova(Clone)").gameObject;
            Nova.SetActive(false);
            for (int i = 0; i < 2; i++)
            {
                Child(Nova.transform, "Particles" + i).gameObject.AddComponent<ParticleSystemRenderer>().material = new Material();
            }
            Skin = Child(Child(ScaledSpace.Instance.transform, "Korona"), "koronasurface(Clone)").gameObject;

            HighLogic.LoadedScene = GameScenes.MAINMENU;
            if (typeof(MatterStreamToggler).GetCustomAttribute<KSPAddon>().startup == KSPAddon.Startup.MainMenu)
            {
                new GameObject("MatterStreamToggler").AddComponent<MatterStreamToggler>();
            }
        }

        public static void Main()
        {
            Host host = new Host();
            host.Frame();
            foreach (GameScenes scene in typeof(SkinToggler).GetCustomAttribute<KSPScenario>().scenes)
            {
                host.LoadScene(scene);
                for (int i = 0; i < 44; i++)
                {
                    host.Frame();
                }
            }
            host.LoadScene(GameScenes.MAINMENU);
            Console.WriteLine("Saved node: passCount = " + host.Node.GetValue("passCount") + ", isExpanding = " +
                host.Node.GetValue("isExpanding") + ", currentRadius = " + host.Node.GetValue("currentRadius"));
        }

        // Leaving a scene saves the scenario's node and removes it; entering one its attribute names makes a
        // new scenario and loads that node into it.
        public void LoadScene(GameScenes scene)
        {
            if (Scenario != null)
            {
                Scenario.OnSave(Node);
                UnityEngine.Object.Destroy(Scenario);
                Scenario = null;
            }
            Console.WriteLine("=== Scene: " + scene);
            HighLogic.LoadedScene = scene;
            if (Array.IndexOf(typeof(SkinToggler).GetCustomAttribute<KSPScenario>().scenes, scene) >= 0)
            {
                Scenario = new GameObject("SkinToggler").AddComponent<SkinToggler>();
                Scenario.OnLoad(Node);
            }
        }

        public void Frame()
        {
            Planetarium.UniversalTime += TimeWarp.deltaTime;
            Move();
            MonoBehaviour.Frame();
        }

        private void Move()
        {
            double angle = 2 * Math.PI * Planetarium.UniversalTime / Period;
            double distance = 1.55e10 + 1.5e9 * Math.Cos(angle);
            Korona.position = new Vector3d(distance * Math.Cos(angle), 0, distance * Math.Sin(angle));
        }

        private static Transform Child(Transform parent, string name)
        {
            Transform child = new GameObject(name).transform;
            child.parent = parent;
            return child;
        }
    }
}
