// The start: the host's part that Unity's player plays. It starts the game server stand-in with its seed,
// builds the welcome and sign-in screens as their scenes hold them, signs a seeded user in as she would type
// it, runs frames, and prints where the app went and who is signed in.
using System;
using System.IO;
using AppScenes.Login.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

var server = new SeekServer.Server();
server.Start(Path.Combine(AppContext.BaseDirectory, "seed.json"));
PlayerPrefsSeek.saveUrlBase(server.BaseUrl);
Environment.SetEnvironmentVariable("UNITY_HOST_MAP", "bundles.example=" + server.BaseUrl);
SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Scene: " + scene.name);
// The player's build list (the scenes it can load), as far as this start goes: the launch scene first.
EngineHost.SceneNames.AddRange(new[] { "Welcome", "SignIn", "FeedScene" });

// The SignIn scene: the navigation bar, and the sign-in form whose button calls LoginButtonPressed.
ControllerLogin login = null;
EngineHost.RegisterScene("SignIn", () =>
{
    UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/NavigationBar"));
    var form = new GameObject("SignIn", typeof(Canvas));
    login = form.AddComponent<ControllerLogin>();
    login.TextUsername = Add<InputField>(form, "Email");
    login.TextPassword = Add<InputField>(form, "Password");
    login.ContentPolicyAndTerms = Add<RectTransform>(form, "Terms").gameObject;
    Add<Text>(login.ContentPolicyAndTerms, "Text"); // one Text for each 3000-character part of the terms
    login.TextFileTermsOfService = Resources.Load<TextAsset>("TermsOfService");
    login.swipeCodeButton = Add<Button>(form, "SwipeCodes");
    Add<Button>(form, "SignInButton").onClick.AddListener(login.LoginButtonPressed);
});

// The first scene: the welcome splash, which sends a new user to SignIn.
EngineHost.RegisterScene("Welcome", () => new GameObject("Welcome").AddComponent<ControllerWelcome>());
SceneManager.LoadScene("Welcome");
EngineHost.RunUntil(() => login != null, 1);

login.TextUsername.text = "ana@seek.test";
login.TextPassword.text = "ana-pass";
GameObject.Find("SignInButton").GetComponent<Button>().onClick.Invoke();
EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "FeedScene", 10);

var user = CurrentUser.GetUser();
Console.WriteLine(user == null ? "Nobody is signed in." : "Signed in: " + user.name + " <" + user.email + ">");
server.Stop();

static T Add<T>(GameObject parent, string name) where T : Component
{
    var child = new GameObject(name, typeof(RectTransform));
    child.transform.SetParent(parent.transform, false);
    return child.GetComponent<T>() ?? child.AddComponent<T>();
}
