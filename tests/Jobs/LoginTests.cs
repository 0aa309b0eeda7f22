/*
 * Builds the login prefab's objects by hand and sets LogInManager's and the communicator's private
 * fields by reflection. Requests go to a local StandInServer whose URL is mapped to the hostnames
 * the communicator calls. Tests drive LogInManager through its button and field methods, then wait
 * until login reads null or an error label fills. Build replaces the login and rpc fields each
 * time, so a test that builds twice works on the second object unless it restores the first.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using WebServer;
using Xunit;

namespace Tests.Jobs
{
	// Login and registration post XML-RPC to the sign-in stand-in and show its faults under the right field.
	public class LoginTests
	{
		/// <summary>
		/// Includes non-public members, since the tests read and set private fields.
		/// </summary>
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		/// <summary>
		/// The five error labels; Answered treats any non-empty one as a reply.
		/// </summary>
		static readonly string[] ErrorFields = { "RegistrationEmailErrorText", "RegistrationUsernameText", "RegistrationPasswordText", "LoginUsernameErrorText", "LoginPasswordErrorText" };
		LogInManager login;
		GalleniaXMLRPCCommunicator rpc;

		static object Get(object o, string f) => o.GetType().GetField(f, Any).GetValue(o);
		static void Set(object o, string f, object v) => o.GetType().GetField(f, Any).SetValue(o, v);
		string Error(string field) => ((Text)Get(login, field)).text;
		/// <summary>
		/// The last XML-RPC body the communicator built, kept in its private field.
		/// </summary>
		string Payload => (string)Get(rpc, "xmlRPCValue");
		/// <summary>
		/// Scroll bar size; the tests expect height 800 on the menu and login panels and 1400 on
		/// registration.
		/// </summary>
		Vector2 Bar => ((RectTransform)Get(login, "ScrollAdjustBar")).sizeDelta;

		static StandInServer Server()
		{
			AppHost.Fresh();
			var server = StandInServer.Start(AppHost.NewFolder("web"));
			// Both hostnames go to the same server, so a production and a non-production build
			// both reach it.
			EngineHost.MapHosts(server.BaseUrl, "api.login.example", "staging.login.example");
			return server;
		}

		// The login prefab as a scene holds it: the communicator and the manager on one object, its panels and labels under it.
		void Build(bool production = false)
		{
			var go = new GameObject("LogIn");
			// Inactive until every field is set, so when it is activated its components start
			// fully wired.
			go.SetActive(false);
			rpc = go.AddComponent<GalleniaXMLRPCCommunicator>();
			Set(rpc, "isPRODUCTION", production);
			login = go.AddComponent<LogInManager>();
			foreach (string panel in new[] { "MenuContainer", "LoginContainer", "RegistrationContainer" })
				Set(login, panel, AppHost.Add<RectTransform>(panel, go.transform));
			foreach (string field in ErrorFields) Set(login, field, AppHost.Add<Text>(field, go.transform));
			Set(login, "ScrollAdjustBar", AppHost.Add<RectTransform>("Bar", go.transform));
			go.SetActive(true);
		}

		static bool Until(System.Func<bool> done) => EngineHost.RunUntil(done, 3000);
		/// <summary>
		/// login reads null once its object is gone; otherwise a filled error label means the reply
		/// arrived.
		/// </summary>
		bool Answered() => login == null || ErrorFields.Any(f => Error(f) != "");

		void Register(string name, string email, string password, bool subscribe = false)
		{
			login.RegistrationFromMenuButton();
			login.UsernameFromRegistrationField(name); login.EmailAddressFromRegistrationField(email); login.PasswordFromRegistrationField(password);
			if (subscribe) login.ToggleSubscriptionFromRegistrationButton();
			login.CreateAccountFromRegistrationButton();
		}

		void LogIn(string name, string password)
		{
			login.LoginFromMenuButton();
			login.UserNameFromLoginField(name); login.PasswordFromLoginField(password);
			login.LoginFromLoginButton();
		}

		[Fact]
		public void RegisterThenLogIn_AgainstTheStandIn()
		{
			using var server = Server();
			Build(production: true);
			Transform registration = (Transform)Get(login, "RegistrationContainer");
			Assert.True(((Transform)Get(login, "MenuContainer")).gameObject.activeSelf && !registration.gameObject.activeSelf);
			Assert.Equal(800f, Bar.y);

			// Registration shows its panel and widens the bar; subscribing adds yes_to_lists to
			// the request.
			Register("tester", "t@example.org", "secret", subscribe: true);
			Assert.True(registration.gameObject.activeSelf);
			Assert.Equal(1400f, Bar.y);
			Assert.Contains("<name>yes_to_lists</name>", Payload);
			// A successful reply leaves login null, and the server then holds the new user.
			Assert.True(Until(() => login == null));
			Assert.Equal("t@example.org", server.SignIn.Users.Single(u => u.Name == "tester").Email);

			Build(production: true);
			LogIn("tester", "secret");
			Assert.True(((Transform)Get(login, "LoginContainer")).gameObject.activeSelf);
			Assert.Equal(800f, Bar.y);
			Assert.True(Until(() => login == null));
			// Both the registration and the login POSTed to the login API path.
			Assert.Equal(2, server.Requests.Count(r => r == "POST /xmlrpc/login_api.php"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Theory]
		[InlineData("tester", "new@example.org", "p", "RegistrationUsernameText", "* USER NAME ALREADY TAKEN")]
		[InlineData("other", "t@example.org", "p", "RegistrationEmailErrorText", "* EMAIL ADDRESS ALREADY TAKEN")]
		[InlineData("other", "o@example.org", "", "RegistrationPasswordText", "* INCORRECT PASSWORD")]
		[InlineData("tester", null, "wrong", "LoginUsernameErrorText", "* ISSUE WITH USERNAME+PASSWORD HASH")]
		[InlineData("nobody", null, "secret", "LoginUsernameErrorText", "* EMAIL/USERNAME NOT FOUND")]
		[InlineData("tester", "down", "secret", "LoginUsernameErrorText", "* ISSUES WITH GALLENIA CONNECTION")]
		public void FaultShowsItsMessageUnderItsField(string name, string email, string password, string field, string message)
		{
			using var server = Server();
			server.SignIn.AddUser("tester", "t@example.org", "secret");
			Build();
			// "down" stops the server before a login, so the request gets no answer; a null email
			// means a login, anything else a registration.
			if (email == "down") server.Stop();
			if (email == null || email == "down") LogIn(name, password); else Register(name, email, password);
			Assert.True(Until(Answered));
			Assert.Equal(message, Error(field));
			// The fault shows only under its own field, and the login object stays.
			Assert.All(ErrorFields.Where(f => f != field), f => Assert.Equal("", Error(f)));
			Assert.NotNull(login);
		}

		[Fact]
		public void PayloadsEscapeMarkupAndHashPasswordPlusUserName()
		{
			using var server = Server();
			Build();
			Register("a<b&c", "e@example.org", "p&<");
			// The user name is XML-escaped in the request.
			Assert.Contains("<string>a&lt;b&amp;c</string>", Payload);
			// Built non-production here, and the payload has no reg_source.
			Assert.DoesNotContain("reg_source", Payload);
			Assert.True(Until(() => login == null));
			// The server unescapes the request and stores the password as typed.
			Assert.Equal("p&<", server.SignIn.Users.Single(u => u.Name == "a<b&c").Password);

			server.SignIn.AddUser("tester", "t@example.org", "secret");
			Build();
			LogIn("tester", "secret");
			Assert.Contains("<string>dc7082b4b298d3fd8270766bcb507468</string>", Payload); // md5("secret" + "tester")
			Assert.True(Until(() => login == null));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void SecondLoginObjectLeavesTheFirstInCharge_ReplySayingDefaultIsASuccess()
		{
			using var server = Server();
			server.SignIn.AddUser("tester", "t@example.org", "secret");
			Build();
			var first = (rpc, login);
			Build();
			// The second communicator doesn't replace Instance; the first pair is restored and
			// still logs in.
			Assert.True(GalleniaXMLRPCCommunicator.Instance == first.rpc);
			(rpc, login) = first;
			LogIn("tester", "secret");
			Assert.True(Until(() => login == null));

			Build();
			string reply = System.IO.Path.Combine(AppHost.NewFolder("rpc"), "reply.xml");
			System.IO.File.WriteAllText(reply, "<methodResponse><params><param><value><string>default</string></value></param></params></methodResponse>");
			var wait = typeof(GalleniaXMLRPCCommunicator).GetMethod("WaitForRequest", Any);
			// Runs the private reply coroutine on a local file holding a "default" string, which
			// closes the login without any exception.
			rpc.StartCoroutine((System.Collections.IEnumerator)wait.Invoke(rpc, new object[] { new WWW("file://" + reply) }));
			Assert.True(Until(() => login == null || EngineHost.Exceptions.Any()));
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
