using System;
using EVSATO.Example;
using UnityEngine;
using Xunit;

namespace EVSATO.Tests
{
    // Each test plays the game through the example's host. The stand-in's state is static, so the tests
    // stay in this one class, which xunit runs one test at a time.
    public class JobTests
    {
        [Fact]
        public void MatterStreamShowsAndFacesKoronaWhileClose()
        {
            Host host = new Host();
            host.LoadScene(GameScenes.FLIGHT);
            // With Kor at the origin, Korona is within 1.6e10 m from frame 4 (72 degrees, about
            // 1.596e10 m) to frame 16, so one orbit checks both the shown and the hidden case.
            for (int i = 0; i < 20; i++)
            {
                host.Frame();
                AssertShownAndFacing(host, host.Stream);
            }
        }

        [Fact]
        public void KoronaSkinShowsFacesKoronaAndCountsEachPassOnce()
        {
            Host host = new Host();
            // LoadScene hands host.Node to OnLoad, so the count starts at 1; forty frames are two
            // orbits, so two close passes give 3.
            host.Node.SetValue("passCount", "1", true);
            host.LoadScene(GameScenes.SPACECENTER);
            for (int i = 0; i < 40; i++)
            {
                host.Frame();
                AssertShownAndFacing(host, host.Skin);
            }
            Assert.Equal("3", Saved(host, "passCount"));
        }

        [Fact]
        public void NovaTriggersGrowsFadesByBandsAndSwitchesOff()
        {
            Host host = new Host();
            host.LoadScene(GameScenes.FLIGHT);
            // With these numbers the distance is under 1.5e10 m only from frame 7 (126 degrees,
            // about 1.46e10 m) to frame 13, so the assert after the loop expects the trigger in
            // that span of the first orbit.
            while (!host.Nova.activeSelf)
            {
                Assert.True(Planetarium.UniversalTime < Host.Period, "no nova on the first pass");
                host.Frame();
            }
            Assert.True(Distance(host) < 1.5e10);
            Assert.Equal("0", Saved(host, "passCount"));

            // The trigger frame is the first of the fade; each frame adds one warp step of 1e5 s.
            for (int frames = 2; frames <= 40; frames++)
            {
                host.Frame();
                if (frames == 8)
                {
                    AssertColour(host, 0.4f, 0.2f, 0.1f, 1f - (float)Math.Sqrt(0.2));
                }
                if (frames == 20)
                {
                    AssertColour(host, 0.125f, 0f, 0f, 1f - (float)Math.Sqrt(0.5));
                    float scale = host.Nova.transform.localScale.x;
                    // Expected scale is 100 x (1 + 2 x 20 x 1e5) = 400000100, within 100; each
                    // particle child is expected at a tenth of it, within 10.
                    Assert.Equal(100 * (1 + 2 * 20 * 1e5), scale, 1e2);
                    Assert.Equal(scale / 10, host.Nova.transform.GetChild(0).localScale.x, 1e1);
                }
                Assert.Equal(frames < 40, host.Nova.activeSelf);
            }
            Assert.Equal("False", Saved(host, "isExpanding"));

            // Without Nova(Clone) under Kor the skin still counts, and the triggering pass does not throw.
            host = new Host();
            host.Nova.transform.parent = null;
            host.LoadScene(GameScenes.FLIGHT);
            for (int i = 0; i < 20; i++)
            {
                host.Frame();
            }
            Assert.Equal("0", Saved(host, "passCount"));
        }

        [Fact]
        public void SaveAndLoadKeepCountFlagAndRadiusAndExpansionGoesOn()
        {
            Host host = new Host();
            host.LoadScene(GameScenes.FLIGHT);
            // Fails if two periods pass before the count reaches 1.
            while (Saved(host, "passCount") != "1")
            {
                Assert.True(Planetarium.UniversalTime < 2 * Host.Period, "no second pass");
                host.Frame();
            }
            // The scene change saves into host.Node, destroys the scenario and loads a new one
            // from that node, so the checks below compare the saved text with the fresh scenario's
            // state.
            host.LoadScene(GameScenes.TRACKSTATION);
            Assert.Equal("1", host.Node.GetValue("passCount"));
            Assert.Equal("True", host.Node.GetValue("isExpanding"));
            string radius = host.Node.GetValue("currentRadius");
            Assert.Equal(radius, Saved(host, "currentRadius"));
            // A larger radius one frame later shows the loaded expansion flag takes effect without
            // a new trigger.
            host.Frame();
            Assert.Equal("1", Saved(host, "passCount"));
            Assert.True(float.Parse(Saved(host, "currentRadius")) > float.Parse(radius), "the nova grows on after loading");

            // A value that does not parse leaves 0 or false.
            foreach (string name in new[] { "passCount", "isExpanding", "currentRadius" })
            {
                host.Node.SetValue(name, "x", true);
            }
            host.Scenario.OnLoad(host.Node);
            Assert.Equal("0", Saved(host, "passCount"));
            Assert.Equal("False", Saved(host, "isExpanding"));
            Assert.Equal(0f, float.Parse(Saved(host, "currentRadius")));

            // A game saved while the nova grows and loaded afresh shows the nova again.
            host = new Host();
            host.Node.SetValue("isExpanding", "True", true);
            host.LoadScene(GameScenes.FLIGHT);
            host.Frame();
            Assert.True(host.Nova.activeSelf);
        }

        [Fact]
        public void MatterStreamRunsOnlyInFlightAndTrackingStationAndSixteenBillionMetresIsFar()
        {
            Host host = new Host();
            // The MatterStreamToggler made in the host's main menu starts on this frame; far away
            // in the space centre the stream must stay shown.
            Place(host, 2e10);
            host.LoadScene(GameScenes.SPACECENTER);
            Place(host, 2e10);
            Assert.True(host.Stream.activeSelf);

            host.LoadScene(GameScenes.TRACKSTATION);
            // The limit is strict: 1.6e10 - 1 m shows the stream, exactly 1.6e10 m hides it.
            Place(host, 1.6e10 - 1);
            Assert.True(host.Stream.activeSelf);
            Place(host, 1.6e10);
            Assert.False(host.Stream.activeSelf);
        }

        [Fact]
        public void MatterStreamFindsBodiesAndStreamOnALaterFrame()
        {
            Host host = new Host();
            // While Korona or the stream is missing, far placements leave the stream shown; only
            // once both are back does one hide it, so the lookups must be retried on later frames.
            FlightGlobals.Bodies.Remove(host.Korona);
            Transform kor = host.Stream.transform.parent;
            host.Stream.transform.parent = null;
            host.LoadScene(GameScenes.FLIGHT);
            Place(host, 2e10);
            Assert.True(host.Stream.activeSelf);

            FlightGlobals.Bodies.Add(host.Korona);
            Place(host, 2e10);
            Assert.True(host.Stream.activeSelf);

            host.Stream.transform.parent = kor;
            Place(host, 2e10);
            Assert.False(host.Stream.activeSelf);
        }

        [Fact]
        public void SkinTogglerRemovesItselfWhenABodyIsMissing()
        {
            Host host = new Host();
            FlightGlobals.Bodies.Remove(host.Korona);
            host.LoadScene(GameScenes.FLIGHT);
            Place(host, 2e10);
            Assert.True(host.Scenario.destroyed);
        }

        private static void Place(Host host, double distance)
        {
            host.Korona.position = new Vector3d(distance, 0, 0);
            MonoBehaviour.Frame();
        }

        private static double Distance(Host host) => Vector3d.Distance(host.Korona.position, host.Kor.position);

        private static void AssertShownAndFacing(Host host, GameObject shown)
        {
            // Rotation is compared exactly with LookRotation of the unit direction from Kor to
            // Korona.
            bool close = Distance(host) < 1.6e10;
            Assert.Equal(close, shown.activeSelf);
            if (close)
            {
                Assert.Equal(Quaternion.LookRotation((host.Korona.position - host.Kor.position).normalized), shown.transform.rotation);
            }
        }

        private static string Saved(Host host, string name)
        {
            // A fresh node keeps host.Node as the last scene change left it.
            ConfigNode node = new ConfigNode();
            host.Scenario.OnSave(node);
            return node.GetValue(name);
        }

        private static void AssertColour(Host host, float red, float green, float blue, float alpha)
        {
            // Host gives Nova two Particles children, each with its own material, and both must
            // match.
            foreach (Transform child in host.Nova.transform)
            {
                Color colour = child.gameObject.GetComponent<ParticleSystemRenderer>().material.color;
                Assert.Equal(new[] { red, green, blue, alpha }, new[] { colour.r, colour.g, colour.b, colour.a }, (a, b) => Math.Abs(a - b) < 1e-4f);
            }
        }
    }
}
