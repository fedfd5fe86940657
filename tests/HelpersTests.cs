/*
 * Tests TextFetcher and the Utility helpers. Fetcher resets the host, installs fresh GameSettings,
 * gives a new TextFetcher the language assets, and calls its non-public Load through reflection
 * with the chosen language. The remaining tests call the static helpers directly: Timer, the
 * binary stream encoders, angle math, layer masks and recursive layer setting, and the
 * reuse-then-clone list-row helper.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using MagickaServerUtil.Data;
using UnityEngine;
using Xunit;

public class HelpersTests
{
    /// <summary>
    /// The lang argument picks which file in _languages is loaded. The German test passes English
    /// first and still gets German texts.
    /// </summary>
    private static TextFetcher Fetcher(Language lang, params TextAsset[] files)
    {
        Host.Reset();
        Services.GameSettings = new GameSettings();
        TextFetcher fetcher = new GameObject("Texts").AddComponent<TextFetcher>();
        Host.SetField(fetcher, "_languages", files);
        // Load is internal: ServicesSetup calls it in the game.
        typeof(TextFetcher).GetMethod("Load", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(fetcher, new object[] { lang });
        return fetcher;
    }

    [Fact]
    public void TextFetcherLoadsTheChosenLanguageFile()
    {
        TextFetcher texts = Fetcher(Language.German, Resources.Load<TextAsset>("Languages/English"), Resources.Load<TextAsset>("Languages/German"));
        Assert.Equal("Spielen", texts.Fetch("main_start"));
        // The trailing argument replaces the placeholder in the German text and appears as
        // "(Fehler 2)".
        Assert.Equal("Du bist nicht angemeldet. Bitte melde dich erneut an. (Fehler 2)", texts.Fetch("Network_Error_BadToken", 2));
        // Every English id has a German text.
        string english = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources/Languages/English.txt"));
        // Entry lines hold an id before '}', and lines starting with '#' are skipped. The split on
        // "\r\n" relies on the file using CRLF line endings.
        foreach (string line in english.Split("\r\n").Where(l => l.Contains('}') && !l.StartsWith("#")))
        {
            Assert.True(texts.Exists(line.Substring(0, line.IndexOf('}')).Trim()), line);
        }
    }

    [Fact]
    public void TextFetcherRules()
    {
        // An inline file with a differently cased duplicate, a '#' line and a format line.
        // Fetch("x") still returns "one", so neither the "X" line nor the commented line replaces
        // it.
        TextFetcher texts = Fetcher(Language.English, new TextAsset("x } one\r\nX } two\r\n# x } three\r\ny } %0 and %1|100% %2\r\n", "English"));
        Assert.Equal("one", texts.Fetch("x"));
        // An unknown id comes back unchanged.
        Assert.Equal("missing", texts.Fetch("missing"));
        // %0 and %1 take the arguments and '|' becomes a newline. A literal "100%" and %2, which
        // has no matching argument, both stay as written.
        Assert.Equal("a and b\n100% %2", texts.Fetch("y", "a", "b"));
    }

    [Fact]
    public void TimerCountsElapsedTime()
    {
        // For a 4 s timer, 3 s elapsed gives Percent 3/4 = 0.75. One more second reaches Done,
        // with Time at exactly 4.
        Timer timer = new Timer(4f);
        timer.Update(3f);
        Assert.Equal(3f, timer.Time);
        Assert.Equal(0.75f, timer.Percent);
        Assert.False(timer.Done);
        timer.Update(1f);
        Assert.True(timer.Done);
        Assert.Equal(4f, timer.Time);
        timer.Restart();
        timer.SetTime(1f);
        Assert.Equal(1f, timer.Time);
        timer.Stop();
        Assert.True(timer.Done);
        // A zero-length timer reports Percent 1.
        Assert.Equal(1f, new Timer(0f).Percent);
    }

    [Fact]
    public void BinaryHelpersRoundTrip()
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        bool[] bools = { true, false, false, true, false, false, false, false, false, true };
        // Lengths use 7 bits per byte, with the high bit marking a continuation. 300 has low bits
        // 0x2C, which gets the continuation bit to make 0xAC, and 300 >> 7 = 2. int.MaxValue takes
        // 5 bytes, so the first bool array starts at offset 7.
        Utility.WriteLength(writer, 300);
        Utility.WriteLength(writer, int.MaxValue);
        // Bits are packed from the lowest bit up, with no length. Entries 0 and 3 give 0x09, and
        // entry 9 sets bit 1 of the second byte, giving 0x02.
        Utility.WriteBoolArray(writer, bools);
        // The true flag stores the length too, so the reader can pass 0 and still get all 10
        // values back.
        Utility.WriteBoolArray(writer, bools, true);
        Utility.WriteByteFlags(writer, true, false, true);
        byte[] data = stream.ToArray();
        Assert.Equal(new byte[] { 0xAC, 0x02 }, data.Take(2));
        Assert.Equal(new byte[] { 0x09, 0x02 }, data.Skip(7).Take(2));
        BinaryReader reader = new BinaryReader(new MemoryStream(data));
        Assert.Equal(300, Utility.ReadLength(reader));
        Assert.Equal(int.MaxValue, Utility.ReadLength(reader));
        Assert.Equal(bools, Utility.ReadBoolArray(reader, 10));
        Assert.Equal(bools, Utility.ReadBoolArray(reader, 0, true));
        // Three flags are written into one byte, and reading back always yields eight, with the
        // unwritten ones false.
        Assert.Equal(new[] { true, false, true, false, false, false, false, false }, Utility.ReadByteFlags(reader));
    }

    [Fact]
    public void AngleHelpers()
    {
        // 190 wraps into the range as -170.
        Assert.Equal(-170f, Utility.Cycle(190f, -180f, 180f), 3);
        // Turning from 170 toward -170 goes the short way through 180, so one 5-degree step gives
        // 175 rather than 165.
        Assert.Equal(175f, Utility.RotateAngleTo(170f, -170f, 5f), 3);
        Assert.Equal(165f, Utility.RotateAngleTo(170f, 100f, 5f), 3);
        // The angle is that of the direction from the first point to the second. (1,1) to (1,-2)
        // points straight down, giving -90.
        Assert.Equal(-90f, Utility.AngleBetween(new Vector3(1f, 1f, 0f), new Vector3(1f, -2f, 0f)), 3);
        Assert.Equal(45f, Utility.AngleBetween(Vector3.zero, new Vector3(1f, 1f, 0f)), 3);
    }

    [Fact]
    public void LayerHelpers()
    {
        Host.Reset();
        // The Gui layer is listed twice but is still OR'ed into the mask just once.
        Assert.Equal(UnityLayerMasks.Default | UnityLayerMasks.Gui, Utility.ToLayerMask(new[] { UnityLayer.Default, UnityLayer.Gui, UnityLayer.Gui }));
        Assert.Equal(UnityLayerMasks.Enemy, Utility.ToLayerMask(UnityLayer.Enemy));
        GameObject root = new GameObject("Root");
        GameObject child = new GameObject("Child");
        child.transform.parent = root.transform;
        new GameObject("Grandchild").transform.parent = child.transform;
        // SetLayer reaches the grandchild, so it recurses through the whole hierarchy.
        Utility.SetLayer(root, UnityLayer.Wizard);
        Assert.Equal((int)UnityLayer.Wizard, child.transform.GetChild(0).gameObject.layer);
    }

    [Fact]
    public void ListItemsAreReusedBeforeCloning()
    {
        Host.Reset();
        Transform list = new GameObject("List").transform;
        GameObject prototype = new GameObject("Row");
        prototype.transform.parent = list;
        GameObject spare = new GameObject("Spare");
        spare.transform.parent = list;
        // After the reset every child is inactive. GUIGetNextListItemObject then hands out
        // inactive children in order, the prototype first, and reactivates each one.
        Utility.GUIResetList(list);
        Assert.False(spare.active);
        Assert.Same(prototype, Utility.GUIGetNextListItemObject(list, prototype));
        Assert.Same(spare, Utility.GUIGetNextListItemObject(list, prototype));
        Assert.True(spare.active);
        // A part the prototype's own row hid comes up again in the clone.
        GameObject cost = new GameObject("Cost");
        cost.transform.parent = prototype.transform;
        cost.active = false;
        // With no inactive child left, the prototype is cloned under the list. That makes three
        // children: the prototype, the spare and the clone.
        GameObject clone = Utility.GUIGetNextListItemObject(list, prototype);
        Assert.True(clone.transform.GetChild(0).gameObject.active);
        Assert.NotSame(prototype, clone);
        Assert.Same(list, clone.transform.parent);
        Assert.Equal(3, list.childCount);
    }
}
