/*
 * Tests the shared library pieces on their own: player-preference saves, event listeners on scene
 * objects, typed variables and formatted strings, components that activate or spawn objects by
 * index or by condition, and a cached layout lookup. Tests reset the engine, create assets or
 * GameObjects, and fill private serialized fields through Host.Set before calling the member under
 * test. Scene-based tests register a build callback for scene 0, load the scene and step the
 * engine once before asserting.
 */
using System;
using System.Reflection;
using Klondike.Example;
using Klondike.GameUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using VelteVio.Persistence;
using VelteVio.ScriptableArchitecture.Components;
using VelteVio.ScriptableArchitecture.GameEvents;
using VelteVio.ScriptableArchitecture.Variables;
using Xunit;

using static Klondike.Tests.TestUtil;

namespace Klondike.Tests
{
    public class LibraryTests
    {
        [PlayerPrefsKey("k")]
        public class KeyedPrefs : PlayerPrefsObject<KeyedPrefs>
        {
            public int number;
        }

        public class UnkeyedPrefs : PlayerPrefsObject<UnkeyedPrefs>
        {
            public int number;
        }

        /// <summary>
        /// Matches instance members of any access; it is used to call the non-public OnEnable.
        /// </summary>
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        [Fact]
        public void GameSaves_DeleteLastsPastARestart()
        {
            // Storage starts empty. The second Forget stands in for a restart, so HasSave can only
            // come from what Delete left in storage.
            EmptyPrefs();
            Forget<GameSaves>();
            GameSaves.Instance.Save(new GameSave { seed = 4242 });
            GameSaves.Instance.Delete();
            Forget<GameSaves>();
            Assert.False(GameSaves.Instance.HasSave);
        }

        [Fact]
        public void PlayerPrefsObject_IsStoredUnderItsKeyOrElseItsFullTypeName()
        {
            EmptyPrefs();
            Forget<KeyedPrefs>();
            Forget<UnkeyedPrefs>();
            KeyedPrefs.Instance.number = 7;
            KeyedPrefs.Instance.Save();
            UnkeyedPrefs.Instance.number = 8;
            UnkeyedPrefs.Instance.Save();

            // The key attribute replaces the type name, so the value sits under "k" and nothing
            // sits under the full type name. The unkeyed type falls back to its full name. Fields
            // are stored as JSON text.
            Assert.Contains("\"number\":7", PlayerPrefs.GetString("k", null));
            Assert.Null(PlayerPrefs.GetString(typeof(KeyedPrefs).FullName, null));
            Assert.Contains("\"number\":8", PlayerPrefs.GetString(typeof(UnkeyedPrefs).FullName, null));
        }

        private static (GameEventListener[] listeners, int[] calls) Listeners(GameEvent gameEvent, int count)
        {
            Engine.Reset();
            var listeners = new GameEventListener[count];
            var calls = new int[count];
            Engine.RegisterScene(0, "T", () =>
            {
                for (int i = 0; i < count; i++)
                {
                    // Copies i so each handler counts into its own slot. The handlers run after
                    // the loop, when the shared loop variable equals count and would index out of
                    // range.
                    var index = i;
                    listeners[i] = new GameObject("L" + i).AddComponent<GameEventListener>();
                    Host.Set(listeners[i], "listenTo", gameEvent);
                    listeners[i].Raised += () => calls[index]++;
                }
            });
            // Loading scene 0 and stepping the engine runs the callback, so the listeners exist
            // and are hooked to the event before they are returned.
            SceneManager.LoadScene(0);
            Engine.Step(0.1f);
            return (listeners, calls);
        }

        [Fact]
        public void GameEvent_RaiseReachesEveryEnabledListener_PastOneThatThrows()
        {
            var gameEvent = Engine.CreateAsset<GameEvent>();
            var (listeners, calls) = Listeners(gameEvent, 4);
            // This handler is added after the counting one, so listener 1 counts and then throws.
            // Listener 0 still counts after it, and the disabled listener 3 gets nothing, which
            // gives {1,1,1,0}.
            listeners[1].Raised += () => throw new InvalidOperationException("listener fails");
            listeners[3].enabled = false;

            gameEvent.Raise();

            Assert.Equal(new[] { 1, 1, 1, 0 }, calls);
        }

        [Fact]
        public void GameEvent_ListenersRemovedDuringRaise_NoneSkippedOrCalledTwice()
        {
            var gameEvent = Engine.CreateAsset<GameEvent>();
            var (listeners, calls) = Listeners(gameEvent, 3);
            // Raise runs from the last listener: 2 removes 0, which has not run yet; 1 removes itself.
            listeners[2].Raised += () => listeners[0].enabled = false;
            listeners[1].Raised += () => listeners[1].enabled = false;

            // Listener 0 still counts in this raise even though listener 2 disabled it before its
            // turn, and listener 1 counts once before disabling itself.
            gameEvent.Raise();
            Assert.Equal(new[] { 1, 1, 1 }, calls);

            // Only listener 2 is still enabled, so only its count rises, to 2.
            gameEvent.Raise();
            Assert.Equal(new[] { 1, 1, 2 }, calls);
        }

        /// <summary>
        /// Builds an IntVariable asset whose private defaultValue field is set through Host.Set.
        /// </summary>
        private static IntVariable Int(int defaultValue) =>
            Engine.CreateAsset<IntVariable>(v => Host.Set(v, "defaultValue", defaultValue));

        [Fact]
        public void Variable_RestartsFromDefaultOnEnable()
        {
            var variable = Int(5);
            variable.Value = 9;
            // OnEnable is not public on Variable<int>, so it is invoked by reflection; it drops
            // the assigned 9 and goes back to the default 5.
            typeof(Variable<int>).GetMethod("OnEnable", AnyInstance).Invoke(variable, null);
            Assert.Equal(5, variable.Value);
        }

        [Fact]
        public void Variable_RaisesValueChangedOnlyOnChange_IgnoresWrongUntypedValue_AndTakesNullAsDefault()
        {
            var variable = Int(5);
            int changes = 0;
            variable.ValueChanged += () => changes++;

            // Assigning the value already held raises nothing.
            variable.Value = 5;
            Assert.Equal(0, changes);
            variable.Value = 6;
            Assert.Equal(1, changes);
            // A string cannot become an int, so this untyped set is ignored and no event fires,
            // while the boxed 7 below is accepted.
            variable.UntypedValue = "seven";
            Assert.Equal(6, variable.Value);
            Assert.Equal(1, changes);
            variable.UntypedValue = 7;
            Assert.Equal(7, variable.Value);
            Assert.Equal(2, changes);
            // Null becomes default(int), which is 0, not the variable's default of 5, and it
            // counts as a change from 7.
            variable.UntypedValue = null;
            Assert.Equal(0, variable.Value);
            Assert.Equal(3, changes);
        }

        [Fact]
        public void StringFormat_FormatsItsArgs_AndRefusesASet()
        {
            var count = Int(3);
            var label = Engine.CreateAsset<StringVariable>(v => Host.Set(v, "defaultValue", "cards"));
            var format = Engine.CreateAsset<StringFormat>(v =>
            {
                v.format = "{0} {1}";
                v.args = new Variable[] { count, label };
            });
            // The arguments fill the format when Value is read: {0} takes 3 and {1} takes "cards".
            // After count becomes 4, the next read gives "4 cards".
            Assert.Equal("3 cards", format.Value);

            count.Value = 4;
            Assert.Equal("4 cards", format.Value);

            // Wired as the inspector would: ValueChanged refuses listeners here.
            int changes = 0;
            var onValueChanged = Host.Get<UnityEngine.Events.UnityEvent>(format, "onValueChanged");
            onValueChanged.AddListener(() => changes++);
            // The set leaves the text computed from the arguments unchanged, and the added
            // listener is not called.
            format.Value = "other";
            Assert.Equal("4 cards", format.Value);
            Assert.Equal(0, changes);
        }

        private static GameObject[] Objects(string prefix, int count)
        {
            var objects = new GameObject[count];
            // Names run prefix0, prefix1 and so on; the spawn test matches clone names against
            // these.
            for (int i = 0; i < count; i++)
                objects[i] = new GameObject(prefix + i);
            return objects;
        }

        /// <summary>
        /// With count 3, Ignore picks index 1 directly and picks nothing for 3. Clamp turns 5 into
        /// the last index, 2. Wrap turns 4 into 4 % 3 = 1, and -4 into -4 % 3 = -1, plus 3, which
        /// is 2. An expected value of -1 means no object is picked.
        /// </summary>
        [Theory]
        [InlineData(ActivateGameObjectByIndex.IndexMode.Ignore, 3, 1, 1)]
        [InlineData(ActivateGameObjectByIndex.IndexMode.Ignore, 3, 3, -1)]
        [InlineData(ActivateGameObjectByIndex.IndexMode.Clamp, 3, 5, 2)]
        [InlineData(ActivateGameObjectByIndex.IndexMode.Wrap, 3, 4, 1)]
        [InlineData(ActivateGameObjectByIndex.IndexMode.Wrap, 3, -4, 2)]
        public void ActivateGameObjectByIndex_SelectsByMode(ActivateGameObjectByIndex.IndexMode mode, int count, int index, int expected)
        {
            Engine.Reset();
            var objects = Objects("O", count);
            var activator = new GameObject("A").AddComponent<ActivateGameObjectByIndex>();
            Host.Set(activator, "objects", objects);
            Host.Set(activator, "index", (IntReference)index);
            Host.Set(activator, "outOfBounds", mode);

            activator.Select();

            // All start active, so nothing picked leaves all active.
            for (int i = 0; i < count; i++)
                Assert.Equal(expected == -1 || i == expected, objects[i].activeSelf);
        }

        [Fact]
        public void ActivateGameObjectByIndex_SkipsNullSlots_AndKeepsOthersWhenAsked()
        {
            Engine.Reset();
            var a = new GameObject("a");
            var b = new GameObject("b");
            a.SetActive(false);
            var activator = new GameObject("A").AddComponent<ActivateGameObjectByIndex>();
            // Slot 1 is null. Index 0 turns a on and, by default, turns b off.
            Host.Set(activator, "objects", new[] { a, null, b });
            Host.Set(activator, "index", (IntReference)0);

            activator.Select();
            Assert.True(a.activeSelf);
            Assert.False(b.activeSelf);

            // Picking the null slot changes nothing.
            Host.Set(activator, "index", (IntReference)1);
            activator.Select();
            Assert.True(a.activeSelf);
            Assert.False(b.activeSelf);

            // With deactivateOthers off, b is turned on and a keeps its active state.
            Host.Set(activator, "deactivateOthers", false);
            Host.Set(activator, "index", (IntReference)2);
            activator.Select();
            Assert.True(a.activeSelf);
            Assert.True(b.activeSelf);
        }

        /// <summary>
        /// These are the same modes as above, with Clamp turning 9 into 2. An empty prefab list
        /// spawns nothing, even under Wrap.
        /// </summary>
        [Theory]
        [InlineData(SpawnByIndex.IndexMode.Ignore, 3, 1, 1)]
        [InlineData(SpawnByIndex.IndexMode.Ignore, 3, 3, -1)]
        [InlineData(SpawnByIndex.IndexMode.Clamp, 3, 9, 2)]
        [InlineData(SpawnByIndex.IndexMode.Wrap, 3, 4, 1)]
        [InlineData(SpawnByIndex.IndexMode.Wrap, 3, -4, 2)]
        [InlineData(SpawnByIndex.IndexMode.Wrap, 0, 0, -1)]
        public void SpawnByIndex_SpawnsByMode(SpawnByIndex.IndexMode mode, int count, int index, int expected)
        {
            Engine.Reset();
            var parent = new GameObject("parent").transform;
            var spawner = new GameObject("S").AddComponent<SpawnByIndex>();
            Host.Set(spawner, "prefabs", Objects("P", count));
            Host.Set(spawner, "parent", parent);
            Host.Set(spawner, "index", (IntReference)index);
            Host.Set(spawner, "outOfBounds", mode);

            spawner.Spawn();

            // A spawned prefab appears once under parent, with Unity's clone name: the prefab name
            // followed by "(Clone)".
            Assert.Equal(expected == -1 ? 0 : 1, parent.childCount);
            if (expected != -1)
                Assert.Equal($"P{expected}(Clone)", parent.GetChild(0).gameObject.name);
        }

        [Fact]
        public void ConditionalSpawner_SpawnsThePrefabForTheCondition_NothingWhenUnset()
        {
            Engine.Reset();
            var parent = new GameObject("parent").transform;
            var spawner = new GameObject("C").AddComponent<ConditionalSpawner>();
            Host.Set(spawner, "whenTrue", new GameObject("T"));
            Host.Set(spawner, "whenFalse", new GameObject("F"));
            Host.Set(spawner, "parent", parent);

            Host.Set(spawner, "condition", (BoolReference)true);
            // Each Spawn adds one clone, of the prefab that matches the current condition, in call
            // order.
            spawner.Spawn();
            Host.Set(spawner, "condition", (BoolReference)false);
            spawner.Spawn();
            Assert.Equal(2, parent.childCount);
            Assert.Equal("T(Clone)", parent.GetChild(0).gameObject.name);
            Assert.Equal("F(Clone)", parent.GetChild(1).gameObject.name);

            // With whenFalse unset, a false condition spawns nothing.
            Host.Set(spawner, "whenFalse", null);
            spawner.Spawn();
            Assert.Equal(2, parent.childCount);
        }

#pragma warning disable CS0612
        /// <summary>
        /// CS0612, the warning for using a member marked obsolete, is silenced around this test
        /// because the test uses such members.
        /// </summary>
        [Fact]
        public void GameZoneLayoutContext_FindsTheSceneLayoutOnce()
        {
            Engine.Reset();
            GameZoneLayout layout = null;
            Engine.RegisterScene(0, "T", () =>
                layout = new GameObject("Root").AddComponent<GameZoneLayout>());
            SceneManager.LoadScene(0);
            Engine.Step(0.1f);
            var context = Engine.CreateAsset<GameZoneLayoutContext>();

            // The first read finds the layout built in the scene, and the later read returns that
            // same object even though a new search would not.
            Assert.Same(layout, context.Value);

            // A new search would now find only the second layout.
            layout.gameObject.SetActive(false);
            new GameObject("Other").AddComponent<GameZoneLayout>();
            Assert.Same(layout, context.Value);
        }
#pragma warning restore CS0612
    }
}
