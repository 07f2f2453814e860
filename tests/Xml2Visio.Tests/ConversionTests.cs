/*
 * Runs the converter's entry point end to end on a source with two automatas and reads the saved
 * drawing back as XML. It checks page names, state and connector texts, group nesting and glue
 * targets. One test uses the default texts, one uses a config file that overrides some of them,
 * and one checks the usage message, the error reports and that no output file appears. xUnit
 * creates a new class instance for each test, so each test gets its own temporary folder and the
 * fixed output name does not clash.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

public class ConversionTests
{
    /// <summary>
    /// A1 has state 1 with two actions and an inner automata, state 2 holding state 21, and a
    /// transition from 1 to 21 on x1 and not e2 with action z3. A2 has a single state.
    /// </summary>
    private const string Source = @"<model>
  <automata name='A1'>
    <state name='1' description='Idle'>
      <action type='z' name='z1'/><action type='z' name='z2'/><innerAutomata type='A' name='A2'/>
    </state>
    <state name='2' description='Group'><state name='21' description='Inner'/></state>
    <transition from='1' to='21'>
      <condition><binaryOperation type='and'><node type='x' name='x1'/>
        <unaryOperation type='not'><node type='e' name='e2'/></unaryOperation></binaryOperation></condition>
      <action type='z' name='z3'/>
    </transition>
  </automata>
  <automata name='A2'><state name='1' description='Only'/></automata>
</model>";

    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>Runs the program's Main and returns what it printed.</summary>
    private static string Run(params string[] args)
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // Main is a non-public static method, so it is called by reflection; any exception it
        // throws arrives wrapped in a TargetInvocationException.
        typeof(Xml2Visio.Xml2Visio).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        return output.ToString();
    }

    private string Write(string name, string text)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    private static string Text(XElement shape, string subShape)
    {
        return shape.Elements("shape").Single(s => (string)s.Attribute("name") == subShape).Attribute("text").Value;
    }

    private static XElement State(XElement page, string label)
    {
        // A state shape is recognised by its direct sub-shape R.7 carrying the label. Single makes
        // a missing or repeated label fail the test.
        return page.Descendants("shape").Single(s => s.Elements("shape").Any(r => (string)r.Attribute("name") == "R.7" && (string)r.Attribute("text") == label));
    }

    private static XElement Connector(XElement page)
    {
        return page.Elements("shape").Single(s => (string)s.Attribute("master") == "SW_Connector4");
    }

    [Fact]
    public void ConvertsWithDefaultConfig()
    {
        string output = Run(Write("source.xml", Source), Path.Combine(folder, "out.vsd"));

        Assert.DoesNotContain("Error occured", output);
        XElement[] pages = XElement.Load(Path.Combine(folder, "out.vsd")).Elements("page").ToArray();
        Assert.Equal(new[] { "A1", "A2" }, pages.Select(page => (string)page.Attribute("name")));
        XElement idle = State(pages[0], "1. Idle");
        // Each action is followed by the delimiter, the last one included.
        Assert.Equal("z1\nz2\n", Text(idle, "state_actions"));
        Assert.Equal("A2\n", Text(idle, "state_auto"));
        XElement inner = State(pages[0], "21. Inner");
        // State 21 is a sub-shape of a shape made from the SW_StateGroup master.
        Assert.Equal("SW_StateGroup", (string)inner.Parent.Attribute("master"));
        XElement connector = Connector(pages[0]);
        // Every operand is bracketed, and the unary one twice: e2 becomes (e2), then !(e2), then
        // (!(e2)).
        Assert.Equal("(x1) & (!(e2))", (string)connector.Attribute("text"));
        Assert.Equal("z3\n", Text(connector, "action"));
        Assert.Equal(new[] { (string)idle.Attribute("id"), (string)inner.Attribute("id") }, connector.Elements("glue").Select(glue => (string)glue.Attribute("to")));
        State(pages[1], "1. Only");
    }

    [Fact]
    public void ConvertsWithConfigFileKeepingDefaultsItLeavesOut()
    {
        string config = Write("config.xml", @"<config>
  <state actionDelimeter=', '/>
  <transition outputActionDelimeter='; '>
    <condition bracketStart='[' bracketEnd=']'>
      <binaryOperation type='and' text=' &amp;&amp; '/><unaryOperation type='not' text='not '/>
    </condition>
  </transition>
  <template name='x' text='{0}()'/>
</config>");
        Run(Write("source.xml", Source), Path.Combine(folder, "out.vsd"), config);

        XElement page = XElement.Load(Path.Combine(folder, "out.vsd")).Element("page");
        XElement idle = State(page, "1. Idle");
        Assert.Equal("z1, z2, ", Text(idle, "state_actions"));
        // automatasDelimeter is not in the config file, so its default newline remains.
        Assert.Equal("A2\n", Text(idle, "state_auto"));
        XElement connector = Connector(page);
        // With the template, x1 becomes x1() before bracketing. Type e has no template, so e2
        // stays bare, which gives [not [e2]].
        Assert.Equal("[x1()] && [not [e2]]", (string)connector.Attribute("text"));
        Assert.Equal("z3; ", Text(connector, "action"));
    }

    [Fact]
    public void ReportsUsageAndErrorsWithoutOutput()
    {
        Assert.StartsWith("Usage:", Run(Write("source.xml", Source)));

        string output = Run(Write("broken.xml", "<model><automata>"), Path.Combine(folder, "out.vsd"));
        Assert.Contains("Error occured", output);

        output = Run(Write("unknown.xml", Source.Replace("to='21'", "to='9'")), Path.Combine(folder, "out.vsd"));
        Assert.Contains("Error occured (Transition names unknown state '9'", output);
        // None of the failing runs leaves an output file.
        Assert.False(File.Exists(Path.Combine(folder, "out.vsd")));
    }
}
