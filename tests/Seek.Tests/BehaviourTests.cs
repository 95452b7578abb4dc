using System;
using System.Linq;
using System.Reflection;
using AppScenes.Map.Scripts;
using MalbersAnimations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace Seek.Tests
{
    /// <summary>Section O: the per-frame and per-event components, and the Space Battle they make up (I17).</summary>
    public class BehaviourTests : EngineTest
    {
        /// <summary>
        /// Root of this test's prefabs; it is made on the first Prefab call and kept inactive.
        /// </summary>
        Transform _assets;

        /// <summary>A prefab: an object under an inactive root, so it never runs but its copies do.</summary>
        GameObject Prefab(string name, params Type[] components)
        {
            if (_assets == null) { _assets = new GameObject("Assets").transform; _assets.gameObject.SetActive(false); }
            var go = new GameObject(name);
            go.transform.SetParent(_assets);
            foreach (var c in components) go.AddComponent(c);
            return go;
        }

        /// <summary>
        /// Builds a clip through AudioClip's non-public (name, length) constructor by reflection.
        /// </summary>
        static AudioClip Clip(string name, float length = 1f) =>
            (AudioClip)Activator.CreateInstance(typeof(AudioClip), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { name, length }, null);

        /// <summary>
        /// The ship prefab has a renderer and a collider, its own laser and explosion prefabs and
        /// one 7 s explosion sound; a still ship's behaviour is disabled, so its copies start
        /// disabled too.
        /// </summary>
        GameObject ShipPrefab(bool still)
        {
            var ship = Prefab("Ship", typeof(MeshRenderer), typeof(BoxCollider), typeof(SpaceShipBehaviour));
            var b = ship.GetComponent<SpaceShipBehaviour>();
            b.Laser = Prefab("Laser", typeof(ShotBehavior));
            b.Explosion = Prefab("Explosion", typeof(ParticleSystem), typeof(AudioSource));
            b.ExplosionSfx = new[] { Clip("boom", 7f) };
            b.enabled = !still;
            return ship;
        }

        /// <summary>A fleet; still ships neither move nor shoot.</summary>
        ShipSpawnerBehaviour Fleet(int maxShips, bool still = true) =>
            Stage.Make<ShipSpawnerBehaviour>(s => { s.Ship = ShipPrefab(still); s.MaxShips = maxShips; });

        /// <summary>
        /// The MainCamera tag is what Camera.main looks for.
        /// </summary>
        static Camera MainCamera() { var cam = Stage.Add<Camera>("Camera"); cam.tag = "MainCamera"; return cam; }

        /// <summary>
        /// The laser prefabs sit under the inactive Assets root and are not counted, as the empty
        /// result before any shot in O2 shows; only fired copies are counted.
        /// </summary>
        static ShotBehavior[] Shots => Object.FindObjectsOfType<ShotBehavior>();

        [Fact] // O1
        public void SpawnersKeepEachFleetWithinItsLimits()
        {
            MainCamera();
            // The limits are 20, 20 and 4; after one step the big fleets hold six ships each and
            // the small one all four, 16 in all.
            var (a, b, c) = (Fleet(20), Fleet(20), Fleet(4));
            EngineHost.Step();
            Assert.Equal(new[] { 6, 6, 4 }, new[] { a, b, c }.Select(f => f.ShipList.Count));
            Assert.All(a.ShipList, s => Assert.Equal(100f, s.transform.position.magnitude, 3));
            Assert.Same(a, a.ShipList[0].GetComponent<SpaceShipBehaviour>().ShipSpawner);
            // Copies the first n ships before exploding them, because a lost ship leaves its
            // fleet's list (O3 sees the list empty after the explosion).
            void Lose(ShipSpawnerBehaviour f, int n) { foreach (var s in f.ShipList.Take(n).ToList()) s.GetComponent<SpaceShipBehaviour>().Explode(); }

            // a falls from 6 to 2 ships, which is under 3, so it gets one back: 3 + 6 + 4 = 13 up.
            Lose(a, 4);
            EngineHost.RunFor(4f);
            // A fleet under 3 always gets a ship; with 12 or more up, nobody else does.
            Assert.Equal(new[] { 3, 6, 4 }, new[] { a, b, c }.Select(f => f.ShipList.Count));
            // b loses all six, leaving 3 + 0 + 4 = 7 up, which is under 12, so a and b refill
            // while c stays at four.
            Lose(b, 6);
            EngineHost.RunFor(8f);
            // Under 12 up, fleets refill to 12 in all (13 if a fleet under 3 came last); the small fleet has spent its 4.
            Assert.InRange(a.ShipList.Count + b.ShipList.Count + c.ShipList.Count, 12, 13);
            Assert.True(b.ShipList.Count >= 3 && c.ShipList.Count == 4);
            // ShipCount is MaxShips less the ships lost: 20 − 4 = 16 for a, 20 − 6 = 14 for b, and
            // 4 for c, which lost none.
            Assert.Equal(new[] { 16, 14, 4 }, new[] { a, b, c }.Select(f => f.ShipCount));
        }

        [Fact] // O2
        public void AShipChasesTheNearestEnemyAndFiresWhenItFacesIt()
        {
            MainCamera();
            // Limits of 0 keep both spawners from adding ships, so only the ships placed by hand
            // take part.
            var (mine, theirs) = (Fleet(0), Fleet(0));
            EngineHost.Step();
            // A moving ship at the origin, registered with its fleet as a spawned ship would be.
            var ship = Object.Instantiate(ShipPrefab(false), Vector3.zero, Quaternion.identity);
            ship.GetComponent<SpaceShipBehaviour>().ShipSpawner = mine;
            mine.ShipList.Add(ship);
            // The enemies are at (20, 0, 90), about 92.2 away, and (-60, 0, 150), about 161.6
            // away; the first is nearest and lies towards +x, so the ship turns that way and
            // closes in.
            theirs.ShipList.Add(Object.Instantiate(theirs.Ship, new Vector3(20, 0, 90), Quaternion.identity));
            theirs.ShipList.Add(Object.Instantiate(theirs.Ship, new Vector3(-60, 0, 150), Quaternion.identity));

            // By 0.4 s the ship has turned and moved but not fired; by 1.1 s it faces the target
            // and has fired its two lasers.
            EngineHost.RunFor(0.4f);
            Assert.Empty(Shots);
            Assert.True(ship.transform.forward.x > 0.05f && ship.transform.position.z > 15);
            EngineHost.RunFor(0.7f);
            Assert.Equal(2, Shots.Length);
            Assert.All(Shots, s => Assert.Same(ship, s.Owner));
            // The leading shot, the one with the highest z, is gone 2 s later.
            var first = Shots.OrderBy(s => s.transform.position.z).Last();
            EngineHost.RunFor(2f);
            Assert.True(first == null);
        }

        [Fact] // O3, O4
        public void ATapFiresTwoLasersAndALaserInsideAShipExplodesIt()
        {
            // One still ship, which neither moves nor shoots, serves as the target.
            var fleet = Fleet(1);
            var gun = Stage.Make<CameraGunBehaviour>(g =>
            {
                g.Laser = Prefab("Laser", typeof(ShotBehavior));
                g.gameObject.AddComponent<AudioSource>().clip = Clip("pew");
            });
            EngineHost.Step();
            var ship = fleet.ShipList[0];
            ship.transform.position = new Vector3(0, 0, 50);

            // A press at screen point zero fires two lasers at once, one at x = -0.5 and one at
            // 0.5, and plays one pew.
            EngineHost.SetMouse(Vector3.zero, true);
            EngineHost.Step();
            Assert.Equal(2, Shots.Length);
            Assert.Equal(new[] { -0.5f, 0.5f }, Shots.Select(s => s.transform.position.x).OrderBy(x => x).Select(x => (float)Math.Round(x, 1)));
            Assert.Equal("pew", Assert.Single(gun.GetComponent<AudioSource>().PlayedOneShots).name);

            // Within 1 s a laser is inside the ship and explodes it: the fleet's count drops from
            // 1 to 0, the hull is hidden at once, and the explosion copy plays boom.
            EngineHost.RunFor(1f);
            Assert.Single(Shots);
            Assert.Equal(0, fleet.ShipCount);
            Assert.Empty(fleet.ShipList);
            Assert.False(ship.GetComponent<MeshRenderer>().enabled);
            var fx = GameObject.Find("Explosion(Clone)");
            Assert.Equal("boom", Assert.Single(fx.GetComponent<AudioSource>().PlayedOneShots).name);
            // The hidden ship and the other laser are gone by 2.6 s after the tap, and the
            // explosion by 7.6 s.
            EngineHost.RunFor(1.6f);
            Assert.True(ship == null);
            Assert.Empty(Shots);
            EngineHost.RunFor(5f);
            Assert.True(fx == null);
        }

        /// <summary>
        /// Builds the private nested team entries by reflection, each with its fleet, its panel and
        /// a scale running from 0.5 to 1 over 2 s, and stores them in the component's _teams array.
        /// </summary>
        static SpaceBattleVictory Victory(params (ShipSpawnerBehaviour fleet, GameObject panel)[] teams) =>
            Stage.Make<SpaceBattleVictory>(v =>
            {
                var type = typeof(SpaceBattleVictory).GetNestedType("SpaceBattleTeam", BindingFlags.NonPublic);
                var array = Array.CreateInstance(type, teams.Length);
                for (var i = 0; i < teams.Length; i++)
                {
                    var team = Activator.CreateInstance(type);
                    team.Set("Spawner", teams[i].fleet); team.Set("VictoryPanel", teams[i].panel);
                    team.Set("StartScale", 0.5f); team.Set("EndScale", 1f); team.Set("TransitionTime", 2f);
                    array.SetValue(team, i);
                }
                v.Set("_teams", array);
            });

        /// <summary>
        /// Panels start inactive, so showing one can be seen as activeSelf turning true.
        /// </summary>
        static GameObject Panel(string name) { var p = Stage.Go(name); p.SetActive(false); return p; }

        [Fact] // I17 with O5, O6
        public void SpaceBattleShowsTheCountsAndTheLastFleetsVictoryPanel()
        {
            // Fleets of one and two ships; each TextController shows its own fleet's count.
            var (near, far) = (Fleet(1), Fleet(2));
            var texts = new[] { near, far }.Select(f => Stage.Make<TextController>(t => t.UpdateText = f).LinkedText).ToArray();
            var (nearPanel, farPanel) = (Panel("NearWins"), Panel("FarWins"));
            Victory((near, nearPanel), (far, farPanel));
            // The AR camera: the camera feed behind, the gyro steering it, the gun on it.
            EngineHost.WebCamDevices.Add(new WebCamDevice("back"));
            Stage.Make<CameraGunBehaviour>(g =>
            {
                g.Laser = Prefab("Laser", typeof(ShotBehavior));
                g.gameObject.AddComponent<AudioSource>();
                g.gameObject.AddComponent<Camera>();
                g.gameObject.AddComponent<WebcamBackgroundBehaviour>();
                g.gameObject.AddComponent<HeadTrackingBehaviour>();
            });
            EngineHost.SetGyro(new Quaternion(-0.7071068f, 0, 0, -0.7071068f)); // phone held upright: the camera looks along +z
            EngineHost.Step(2);
            Assert.True(Object.FindObjectOfType<RawImage>().texture is WebCamTexture);
            Assert.Equal(new[] { "1", "2" }, texts.Select(t => t.text));
            // The near fleet's only ship is put 30 ahead of the upright camera, where the tap's
            // lasers reach it.
            near.ShipList[0].transform.position = new Vector3(0, 0, 30);

            EngineHost.SetMouse(Vector3.zero, true);
            EngineHost.RunFor(1f);
            // Losing its one ship takes near to 0 and leaves far as the last fleet with ships, so
            // only far's panel shows.
            Assert.Equal(new[] { "0", "2" }, texts.Select(t => t.text));
            Assert.False(nearPanel.activeSelf);
            Assert.True(farPanel.activeSelf);
            // One second into the 2 s growth from StartScale 0.5, the panel is between 0.55 and
            // 0.8; 2 s later it has reached EndScale 1.
            Assert.InRange(farPanel.transform.localScale.x, 0.55f, 0.8f);
            EngineHost.RunFor(2f);
            Assert.Equal(Vector3.one, farPanel.transform.localScale);
        }

        [Fact] // O5
        public void VictoryShowsNothingWhenNoFleetIsLeftAndShowsOnlyOnce()
        {
            // a has a limit of 0 and b a limit of 1, so after one step only b has ships and its
            // panel shows.
            var (a, b) = (Fleet(0), Fleet(1));
            var (panelA, panelB) = (Panel("A"), Panel("B"));
            Victory((a, panelA), (b, panelB));
            EngineHost.Step();
            Assert.True(panelB.activeSelf);
            // Swapping the counts afterwards does not show a's panel, because the result is shown
            // only once.
            b.ShipCount = 0; a.ShipCount = 1;
            EngineHost.RunFor(1f);
            Assert.False(panelA.activeSelf);

            // With both fleets at 0, no fleet is left and no panel shows.
            var (c, d) = (Fleet(0), Fleet(0));
            var panelC = Panel("C");
            Victory((c, panelC), (d, Panel("D")));
            EngineHost.RunFor(1f);
            Assert.False(panelC.activeSelf);
        }

        [Fact] // O7
        public void TheCameraBackgroundShowsTheCameraFramesOnceTheyCome()
        {
            EngineHost.WebCamDevices.Add(new WebCamDevice("back"));
            Stage.Make<WebcamBackgroundBehaviour>(w => w.gameObject.AddComponent<Camera>());
            EngineHost.Step();
            var canvas = Object.FindObjectOfType<Canvas>();
            Assert.Equal((RenderMode.ScreenSpaceCamera, 999.99f), (canvas.renderMode, canvas.planeDistance));
            var feed = canvas.GetComponentInChildren<RawImage>();
            var texture = Assert.IsType<WebCamTexture>(feed.texture);
            Assert.True(texture.isPlaying && texture.deviceName == "back" && feed.material.mainTexture == texture);
            var fitter = feed.GetComponent<AspectRatioFitter>();
            // Before any frame the fitter's ratio is 1; a 640 × 480 frame sets it to 640 / 480 ≈
            // 1.333 and the uv rect to the full image.
            Assert.Equal(1f, fitter.aspectRatio);

            EngineHost.PushWebCamFrame(new Color32[640 * 480], 640, 480);
            EngineHost.Step();
            Assert.Equal(640f / 480f, fitter.aspectRatio);
            Assert.Equal(new Rect(0, 0, 1, 1), feed.uvRect);
        }

        [Fact] // O8 (I17)
        public void HeadTrackingFollowsTheGyroAndBackLoadsTheFirstScene()
        {
            var head = Stage.Make<HeadTrackingBehaviour>();
            head.transform.position = new Vector3(1, 2, 3);
            EngineHost.SetGyro(new Quaternion(0.1f, 0.3f, 0.3f, 0.9f));
            EngineHost.Step();
            // The head is put under a new CamParent at the head's own position, turned 90° about
            // x.
            var parent = head.transform.parent;
            Assert.Equal(("CamParent", new Vector3(1, 2, 3)), (parent.name, parent.position));
            Assert.Equal(90f, parent.eulerAngles.x, 3);
            Assert.True(Input.gyro.enabled);
            // The local rotation is the gyro attitude with z and w negated: (0.1, 0.3, 0.3, 0.9)
            // becomes (0.1, 0.3, -0.3, -0.9).
            Assert.True(new Quaternion(0.1f, 0.3f, -0.3f, -0.9f) == head.transform.localRotation);

            EngineHost.Step();
            // A buildIndex of -1 marks the test scene as one that is not in the build; the Back
            // GUI button loads build scene 0.
            Assert.Equal(-1, SceneManager.GetActiveScene().buildIndex);
            EngineHost.PressGuiButton = "Back";
            EngineHost.Step();
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact] // O8
        public void HeadTrackingLeavesTheCameraWithoutAGyroscope()
        {
            // Without a gyroscope the head is neither reparented nor turned, whatever attitude the
            // gyro reports.
            EngineHost.SupportsGyroscope = false;
            var head = Stage.Make<HeadTrackingBehaviour>();
            EngineHost.SetGyro(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f));
            EngineHost.Step();
            Assert.Null(head.transform.parent);
            Assert.Equal(Quaternion.identity, head.transform.localRotation);
        }

        [Fact] // O9
        public void TheDragonFliesToATargetAndPicksANewOneThere()
        {
            // Sets speed 3 and adds a MalbersInput for the mover to steer through.
            var dragon = Stage.Make<DragonMover>(d => { d.gameObject.AddComponent<MalbersInput>(); d.speed = 3f; });
            var input = dragon.GetComponent<MalbersInput>();
            EngineHost.Step();
            var target = dragon.Target;
            Assert.True(input.Fly);
            Assert.Equal(20f, target.magnitude, 3);
            // After the first step flight is on, the target lies 20 from the origin, and the
            // dragon has moved 0.1 along the same direction that it feeds to the input.
            Assert.True(target.normalized * 0.1f == dragon.transform.position && target.normalized == input.MoveDirection);

            // Placing it 96% of the way there, 19.2 of the 20 units, counts as arriving: a new
            // target is picked and We're here. is logged.
            dragon.transform.position = target * 0.96f;
            EngineHost.Step();
            Assert.NotEqual(target, dragon.Target);
            Assert.Contains("We're here.", EngineHost.Logs.Last());
        }

        [Fact] // O10
        public void TheChestSpawnerAddsAChestEachFrameAndClearsThemAtAHundred()
        {
            // The chest prefab has no Rigidbody, so every Rigidbody found belongs to a chest that
            // the spawner made.
            var spawner = Stage.Make<ChestSpawner>(c => c.chestObject = Prefab("Chest"));
            spawner.transform.position = new Vector3(0, 5, 0);
            // One chest per step for 99 steps, each at the spawner's position; the 100th step
            // clears them all.
            EngineHost.Step(99);
            var chests = Object.FindObjectsOfType<Rigidbody>();
            Assert.Equal(99, chests.Length);
            Assert.All(chests, c => Assert.Equal(new Vector3(0, 5, 0), c.transform.position));
            EngineHost.Step();
            Assert.Empty(Object.FindObjectsOfType<Rigidbody>());
        }

        [Fact] // O11, O12 (I14)
        public void GemsInBothEyesRaiseTheCabinAndShowTheWonImage()
        {
            var cam = MainCamera();
            // The moai stands 10 ahead at scale 5; the eye points below are given in its local
            // space.
            var moai = Stage.Go("Moai").transform;
            moai.position = new Vector3(0, 0, 10);
            moai.localScale = Vector3.one * 5;
            var storm = Stage.Go("SandStorm");
            // Two sand emitters under the storm, which stay off until both eyes are filled.
            var emitters = new[] { Stage.Add<EllipsoidParticleEmitter>("Sand1", storm.transform), Stage.Add<EllipsoidParticleEmitter>("Sand2", storm.transform) };
            var cabin = Stage.Make<ShowCabinBehaviour>(c =>
            {
                c.Set("_sandStorm", storm);
                c.Set("_earthquakeClip", Clip("quake"));
                c.TempYouWonImage.SetActive(false);
            });
            var sparks = Prefab("Sparks", typeof(ParticleSystem));
            var gems = new[] { 0, 1 }.Select(i => Stage.Make<SocketGemBehaviour>(g =>
            {
                g.gameObject.AddComponent<PickupInteractionBehaviour>();
                g.gameObject.AddComponent<Rigidbody>();
                g.Set("_particlePrefab", sparks);
                g.Set("_audio", Clip("click"));
            })).ToArray();
            EngineHost.Step();
            Assert.All(emitters, e => Assert.False(e.emit));

            // The player carries one gem into the left eye and puts the other into the right eye.
            EngineHost.Send(gems[0].gameObject, "OnMouseDown");
            // The camera stands 0.5 behind the left-eye point, so the gem carried 0.5 in front of
            // it (as the last test shows for the grate) is held at that eye.
            cam.transform.position = moai.TransformPoint(new Vector3(-0.29f, 1.52f, 0.1f)) - cam.transform.forward * 0.5f;
            // The second gem is put straight into the right eye.
            gems[1].transform.position = moai.TransformPoint(new Vector3(0.35f, 1.5f, 0.12f));
            EngineHost.Step(2);
            Assert.All(gems, g => Assert.Same(moai, g.transform.parent));
            // The carried gem's local position ends up close to the point aimed at, (-0.29, 1.52,
            // 0.1).
            Assert.Equal(new Vector3(-0.2880541f, 1.516892f, 0.1188362f), gems[0].transform.localPosition);
            Assert.Equal(Vector3.one * 5, gems[0].transform.localScale);
            Assert.All(gems, g => Assert.True(g.GetComponent<PickupInteractionBehaviour>() == null && g.GetComponent<Rigidbody>() == null));
            Assert.All(gems, g => Assert.Equal("click", g.GetComponent<AudioSource>().clip.name));
            // Two sparks, one per socketed gem; the prefab under the inactive root is not counted.
            Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Length);
            cam.transform.position = Vector3.zero;

            var start = cabin.transform.position;
            EngineHost.Step(2);
            Assert.All(emitters, e => Assert.True(e.emit));
            Assert.True(cabin.GetComponents<AudioSource>()[0].isPlaying);
            EngineHost.RunFor(9f);
            Assert.Equal(start.y + 3, cabin.transform.position.y, 1);
            Assert.All(emitters, e => Assert.False(e.emit));
            Assert.InRange(EngineHost.VibrateCount, 260, 275);
            Assert.False(cabin.TempYouWonImage.activeSelf);
            EngineHost.RunFor(2f);
            Assert.True(cabin.TempYouWonImage.activeSelf);
        }

        [Fact] // O13
        public void TheBottleBreaksOnlyOnAStone()
        {
            var bottle = Stage.Make<BottleRockSmashBehaviour>(b => b.Set("_brokenBottle", Prefab("Broken")));
            bottle.transform.position = new Vector3(1, 2, 3);
            EngineHost.Step();
            // A collider named Stones does not break the bottle; only the name Stone does.
            EngineHost.Send(bottle.gameObject, "OnCollisionEnter", new Collision(Stage.Go("Stones")));
            EngineHost.Step();
            Assert.True(bottle != null);
            EngineHost.Send(bottle.gameObject, "OnCollisionEnter", new Collision(Stage.Go("Stone")));
            EngineHost.Step();
            Assert.True(bottle == null);
            // The broken copy takes the bottle's place at (1, 2, 3).
            Assert.Equal(new Vector3(1, 2, 3), GameObject.Find("Broken(Clone)").transform.position);
        }

        [Fact] // O14
        public void TheRadioPausesAndResumesOnATap()
        {
            var radio = Stage.Make<RadioBehaviors>(r => r.gameObject.AddComponent<AudioSource>().clip = Clip("song"));
            var audio = radio.GetComponent<AudioSource>();
            var playing = new bool[3];
            // Each tap toggles the radio, giving play, pause, play.
            for (var i = 0; i < 3; i++) { EngineHost.Send(radio.gameObject, "OnMouseDown"); playing[i] = audio.isPlaying; }
            Assert.Equal(new[] { true, false, true }, playing);
        }

        [Fact] // O17
        public void MapChestsSpinFromARandomYawAndShowTheirBoost()
        {
            ArPointHandler Chest(string boost)
            {
                ArPointHandler chest = null;
                EngineHost.Build(() =>
                {
                    chest = Stage.Add<ArPointHandler>("Chest");
                    chest.ArPoint = new ArPoint { boost_expires = boost };
                    chest.Ps = chest.gameObject.AddComponent<ParticleSystem>();
                });
                return chest;
            }
            // One chest has a boost expiry and one has none; only the boosted one emits particles.
            var (boosted, plain) = (Chest("2030-01-01"), Chest(null));
            EngineHost.Step();
            var yaw = boosted.transform.eulerAngles.y;
            Assert.NotEqual(plain.transform.eulerAngles.y, yaw);
            Assert.Equal((true, false), (boosted.Ps.emission.enabled, plain.Ps.emission.enabled));
            EngineHost.Step(30);
            // 30 steps add 20° of yaw, wrapped into 0 to 360 by Mathf.Repeat; once map animation
            // is turned off in the player prefs, 30 more steps add nothing.
            Assert.Equal(Mathf.Repeat(yaw + 20, 360), boosted.transform.eulerAngles.y, 2);
            PlayerPrefsSeek.SaveShouldAnimateMapModels(false);
            EngineHost.Step(30);
            Assert.Equal(Mathf.Repeat(yaw + 20, 360), boosted.transform.eulerAngles.y, 2);
        }

        [Fact] // O20
        public void TheLoadingSpinnerTurnsUntilItStops()
        {
            var spinner = Stage.Make<LoadingImage>(l => l.gameObject.AddComponent<Image>());
            EngineHost.Step();
            spinner.ShouldStart();
            // 15 steps turn the spinner to 100° about z and give its Image a sprite; after it
            // stops, it is back at the identity rotation.
            EngineHost.Step(15);
            Assert.Equal(100f, spinner.transform.eulerAngles.z, 2);
            Assert.NotNull(spinner.GetComponent<Image>().sprite);
            EngineHost.RunFor(0.6f);
            spinner.ShouldStop();
            EngineHost.Step();
            Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, spinner.transform.rotation), 2);
        }

        [Fact] // O21
        public void TheLoadingRotationShrinksAndSpinsAtOneRateHoweverOftenItIsEnabled()
        {
            var loading = Stage.Make<RotationForLoading>();
            // The scale is already 0.3 once the component is made, before any step.
            Assert.Equal(Vector3.one * 0.3f, loading.transform.localScale);
            // Turn measures the angle turned over 0.1 s.
            float Turn() { var before = loading.transform.rotation; EngineHost.RunFor(0.1f); return Quaternion.Angle(before, loading.transform.rotation); }
            EngineHost.Step();
            var once = Turn();
            Assert.True(once > 1f);
            loading.enabled = false;
            Assert.Equal(0f, Turn(), 2);
            loading.enabled = true;
            // Disabling and reactivating must not add extra turning: the rate matches the first
            // measurement to the nearest degree.
            loading.gameObject.SetActive(false);
            loading.gameObject.SetActive(true);
            Assert.Equal(once, Turn(), 0);
        }

        [Fact] // O22
        public void ATapEnablesTheAnimator()
        {
            var animate = Stage.Make<OnClickAnimate>(a => a.gameObject.AddComponent<Animator>().enabled = false);
            // OnPointerDown is sent by name with event data that has no EventSystem.
            EngineHost.Send(animate.gameObject, "OnPointerDown", new PointerEventData(null));
            Assert.True(animate.GetComponent<Animator>().enabled);
        }

        [Fact] // O23
        public void DestroySoonRemovesItsObjectAfterThreeSeconds()
        {
            var soon = Stage.Make<DestroySoon>();
            // At 3 s the object still exists; it is gone one step later.
            EngineHost.RunFor(3f);
            Assert.True(soon != null);
            EngineHost.Step();
            Assert.True(soon == null);
        }

        [Fact] // the pick-up lock (I13's grate, I14's gems)
        public void ALockedPickUpStaysUntilUnlockedAndIsThenCarriedInFrontOfTheCamera()
        {
            // The main camera stands at (0, 1, 0) and looks along +z.
            MainCamera().transform.position = new Vector3(0, 1, 0);
            var state = Stage.Make<ArExperienceState>();
            // The grate held by the check component is locked before the first step.
            var check = Stage.Make<CommuterCheckSuccess>(c => { c.Set("_successMessage", "Open!"); c.Get<PickupInteractionBehaviour>("_lockedGrate").Set("_locked", true); });
            var grate = check.Get<PickupInteractionBehaviour>("_lockedGrate");
            grate.gameObject.AddComponent<Rigidbody>();
            EngineHost.Step();
            EngineHost.Send(grate.gameObject, "OnMouseDown");
            EngineHost.Step();
            // Tapping the locked grate leaves it where it was, at the origin.
            Assert.Equal(Vector3.zero, grate.transform.position);

            // With both solution flags set, CheckSuccess shows the success message and the grate
            // can then be picked up.
            state.SetFlagTrue("NameSolutionCorrect");
            state.SetFlagTrue("BagSolutionCorrect");
            check.CheckSuccess();
            Assert.Equal("Open!", check.Get<Text>("_text").text);
            EngineHost.Send(grate.gameObject, "OnMouseDown");
            EngineHost.Step();
            // While carried, the grate sits 0.5 in front of the camera and its Rigidbody is
            // kinematic.
            Assert.Equal(new Vector3(0, 1, 0.5f), grate.transform.position);
            Assert.True(grate.GetComponent<Rigidbody>().isKinematic);
            // A further tap drops the grate: moving the camera no longer moves it, and its
            // Rigidbody is no longer kinematic.
            EngineHost.Send(grate.gameObject, "OnMouseDown");
            Object.FindObjectOfType<Camera>().transform.position = Vector3.zero;
            EngineHost.Step();
            Assert.Equal(new Vector3(0, 1, 0.5f), grate.transform.position);
            Assert.False(grate.GetComponent<Rigidbody>().isKinematic);
        }
    }
}
