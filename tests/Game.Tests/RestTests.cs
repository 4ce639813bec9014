/*
 * Checks the REST record layer against the server's in-memory rows: value conversion in
 * RestObject.Get, a create, update, find and delete round trip, and cloud-function errors.
 * BootedTest boots into MainMenu and gives subclasses helpers that read rows straight from
 * Server.Store. RestTests starts each asynchronous call, pumps frames with RunUntil until its
 * callback fires, then checks the stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Tests of my area that need the game booted against the server stand-in (quiet first scene: MainMenu).
public abstract class BootedTest : GameTest
{
	/// <summary>
	/// The constructor fails when startup data did not load, so no test in a derived class runs
	/// against partly loaded data.
	/// </summary>
	protected BootedTest() : base("MainMenu") { Assert.True(StartupLoaded(), "startup data did not load"); }

	protected static ServerData SD { get { return ServerData.Instance; } }
	protected static PlayerData Me { get { return ServerData.Instance.my_player; } }

	protected Dictionary<string, object> Row(string className, string id)
	{
		// Returns the first row of the class whose objectId equals id, or null when the class has
		// no rows or none match. The string cast makes == compare text, not references.
		lock (Server.Store) return Server.Store.TryGetValue(className, out var rows) ? rows.FirstOrDefault(r => (string)r["objectId"] == id) : null;
	}

	protected Dictionary<string, object> MyRow() { return Row("player", Me.playerObjectId); }

	/// <summary>
	/// Stored numbers can arrive as different numeric types, so Convert.ToInt64 reads any of them
	/// as long. A missing key throws from the indexer.
	/// </summary>
	protected static long N(Dictionary<string, object> row, string key) { return Convert.ToInt64(row[key]); }

	// Runs frames until the server has answered every request sent so far that changes the row.
	protected bool Saved(string className, string id, Func<Dictionary<string, object>, bool> done) { return RunUntil(() => { var r = Row(className, id); return r != null && done(r); }, 10f); }
}

public class RestTests : BootedTest
{
	/// <summary>
	/// Builds a dictionary from alternating key and value arguments: D("n", 7L) gives one entry n =
	/// 7. An odd argument count throws on the last index.
	/// </summary>
	static Dictionary<string, object> D(params object[] kv)
	{
		var d = new Dictionary<string, object>();
		for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
		return d;
	}

	[Fact]
	public void GetConvertsServerShapesAndFallsBackToDefault()
	{
		var o = new RestObject(D("n", 7L, "f", 2.6, "s", 12L, "b", true,
			"when", D("__type", "Date", "iso", "2030-01-02T03:04:05.000Z"), "img", D("url", "http://127.0.0.1/a.png"),
			"ptr", D("__type", "Pointer", "className", "cards", "objectId", "c1"), "fbSessionToken", "secret"));
		Assert.Equal(7, o.Get<int>("n"));
		// The test expects 2.6 read as int to give 3, so Get rounds rather than truncates.
		Assert.Equal(3, o.Get<int>("f"));
		Assert.Equal("12", o.Get<string>("s"));
		Assert.True(o.Get<bool>("b"));
		DateTime when = o.Get<DateTime>("when");
		Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc), when);
		Assert.Equal(DateTimeKind.Utc, when.Kind);
		Assert.Equal("http://127.0.0.1/a.png", o.Get<Uri>("img").ToString());
		RestObject ptr = o.Get<RestObject>("ptr");
		Assert.Equal("c1", ptr.ObjectId);
		// Changing the returned pointer leaves the stored value untouched, so each Get of a
		// pointer builds a new RestObject.
		ptr["objectId"] = "changed";
		Assert.Equal("c1", o.Get<RestObject>("ptr").ObjectId);
		Assert.Equal(0, o.Get<int>("missing"));
		// A value that cannot convert to the requested type yields the default, as a missing key
		// does.
		Assert.Equal(0, o.Get<int>("img"));
		// The fbSessionToken key passed to the constructor is not kept.
		Assert.False(o.ContainsKey("fbSessionToken"));

		var p = new RestObject("player", "p1") { { "__type", "Pointer" }, { "gold", 5 } };
		string json = p.ToString();
		// ClassName is still readable below, but neither className nor __type is written into the
		// JSON.
		Assert.DoesNotContain("className", json);
		Assert.DoesNotContain("__type", json);
		Assert.Equal("player", p.ClassName);
		// Setting null removes the key instead of storing a null value.
		p.Set("gold", null);
		Assert.False(p.ContainsKey("gold"));
	}

	[Fact]
	public void SaveAsyncCreatesThenUpdatesTheSameRecordAndDeleteRemovesIt()
	{
		var obj = new RestObject("TestObject") { { "foo", 1 } };
		bool? ok = null;
		// Saving an object without an id creates a row and fills in ObjectId from the reply.
		obj.SaveAsync((s, e) => ok = s);
		Assert.True(RunUntil(() => ok != null));
		Assert.True(ok);
		string id = obj.ObjectId;
		Assert.False(string.IsNullOrEmpty(id));
		Assert.Equal(1L, N(Row("TestObject", id), "foo"));

		obj["foo"] = 2;
		ok = null;
		obj.SaveAsync((s, e) => ok = s);
		Assert.True(RunUntil(() => ok != null) && ok.Value);
		Assert.Equal(id, obj.ObjectId);
		// The second save, made with the id set, updates in place: the class still holds exactly
		// one row.
		Assert.Single(Server.Store["TestObject"]);
		Assert.Equal(2L, N(Row("TestObject", id), "foo"));

		List<RestObject> found = null;
		// FindAsync matches rows whose fields equal the given values. The returned objects carry
		// the queried class name.
		new RestObject("TestObject").FindAsync(new Dictionary<string, object> { { "foo", 2 } }, (s, rows, e) => found = rows);
		Assert.True(RunUntil(() => found != null));
		Assert.Equal(id, found.Single().ObjectId);
		Assert.Equal("TestObject", found[0].ClassName);

		ok = null;
		found[0].DeleteAsync((s, e) => ok = s);
		Assert.True(RunUntil(() => ok != null) && ok.Value);
		Assert.Null(Row("TestObject", id));
	}

	[Fact]
	public void CloudErrorsReachTheCallerAsFailures()
	{
		string error = null;
		bool success = true;
		RestAPI.CallFunctionAsync("noSuchFunction", new Dictionary<string, object>(), (s, json, e) => { success = s; error = e; });
		// success starts true and error starts null, so waiting for error to be set shows that the
		// callback ran.
		Assert.True(RunUntil(() => error != null));
		Assert.False(success);
		Assert.Contains("noSuchFunction", error);
		Assert.Equal("parse", SD.backendService);
	}
}
