/*
 * Checks the scenario rules through Novel: how lines become units, how tag parameters and braces
 * are read, and how if, var, varno, jump and import act when played. Parsing tests call the parser
 * directly; playing tests boot the title and run inline scripts until their end callback fires.
 */
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    // The scenario rules that the story rests on.
    public class RuleTests : Play
    {
        /// <summary>
        /// Fails the test on a rejected script, so callers only get units of a valid one.
        /// </summary>
        static List<Novel.ScenarioUnit> Parse(string s)
        {
            var o = new Novel.Scenario(s);
            Assert.True(o.IsValid);
            return o.SU;
        }

        // Plays an inline script in skip mode and waits for its end.
        static void Run(string sScript)
        {
            bool bEnd = false;
            Novel.Instance.SetAuto(true, 0);
            // PlayInline gives true for a rejected script, so false means accepted, with the end
            // coming later through the callback.
            Assert.False(Novel.Instance.PlayInline(sScript, string.Empty, () => bEnd = true));
            Until(() => bEnd);
        }

        [Fact]
        public void ParserReadsLabelsSpeakersCommentsAndEscapedBrackets()
        {
            // The ; comment drops the rest of its line, tag included, so あ joins the next line
            // with its escaped brackets kept literally; each # line gives its own text unit
            // setting the speaker, fi first, then none.
            List<Novel.ScenarioUnit> a = Parse("*start\n#fi\nあ;コメント[l]\nい\\[x\\]\n#\nう[l]");

            Assert.Equal(new[] { "label", "text", "text", "text", "text", "tag" }, a.ConvertAll(o => o.Type));
            Assert.Equal("start", a[0].Label);
            Assert.True(a[1].Talker1st);
            Assert.Equal("fi", a[1].Talker);
            Assert.Equal("あい[x]", a[2].Text);
            Assert.Equal("fi", a[2].Talker);
            Assert.False(a[2].Talker1st);
            Assert.Equal(string.Empty, a[3].Talker);
            Assert.Equal("う", a[4].Text);
            Assert.Equal("l", a[5].Tag);
        }

        [Fact]
        public void TagParametersTakeQuotesAndInvalidTagsFailTheScript()
        {
            // The quoted value keeps its spaces and =, and a bare name reads as empty.
            Novel.ScenarioUnit o = Parse("[select_new text=\"A = B\" target=*x flag]")[1];

            Assert.Equal("select_new", o.Tag);
            Assert.Equal("A = B", o.GetTagParamVal("text"));
            Assert.Equal("*x", o.GetTagParamVal("target"));
            Assert.Equal(string.Empty, o.GetTagParamVal("flag"));
            Assert.Equal("d", o.GetTagParamVal("none", "d"));
            // A space after the bracket, an unclosed quote and an unclosed bracket each make the
            // script invalid.
            Assert.False(new Novel.Scenario("[ var]").IsValid);
            Assert.False(new Novel.Scenario("[var name=\"a]").IsValid);
            Assert.False(new Novel.Scenario("[var name=a").IsValid);
        }

        [Fact]
        public void VariablesAreExpandedInBraces()
        {
            Boot();
            Novel.SetNovelVal("hp", "3");

            // Braces are filled in while parsing: {hp} becomes 3, unset {none} becomes empty, and
            // lone or doubled braces stay as written.
            Assert.Equal("HP 3", Parse("HP {hp}{none}")[0].Text);
            Assert.Equal("a{b", Parse("a{b")[0].Text);
            Assert.Equal("a}b", Parse("a}b")[0].Text);
            Assert.Equal("{{hp}}", Parse("{{hp}}")[0].Text);
        }

        [Fact]
        public void IfBranchesAndVarAndVarno()
        {
            Boot();
            // n is 2, so the first elsif matches and the second is skipped, leaving r as two;
            // varno leaves the set r alone and only sets t.
            Run("[var name=n value=2]" +
                "[if value1={n} value2=1 operator=\"==\"][var name=r value=one]" +
                "[elsif value1={n} value2=2 operator=\"==\"][var name=r value=two]" +
                "[elsif value1={n} value2=2 operator=\"==\"][var name=r value=again]" +
                "[else][var name=r value=other][endif]" +
                "[if value1={n} value2=2 operator=\"!=\"][var name=s value=ne][else][var name=s value=eq][endif]" +
                "[if value1=a value2=a operator=\"<\"][var name=u value=run][endif]" +
                "[varno name=r value=none][varno name=t value=set]");

            Assert.Equal("two", Novel.GetNovelVal("r"));
            Assert.Equal("eq", Novel.GetNovelVal("s"));
            // The < test on equal strings is false, and an unset variable reads as empty.
            Assert.Equal(string.Empty, Novel.GetNovelVal("u"));
            Assert.Equal("set", Novel.GetNovelVal("t"));
        }

        [Fact]
        public void JumpGoesToALabelHereOrInAnotherFile()
        {
            Boot();
            Run("[jump target=*b][var name=x value=passed]\n*b\n[var name=y value=reached]");
            Assert.Equal(string.Empty, Novel.GetNovelVal("x"));
            Assert.Equal("reached", Novel.GetNovelVal("y"));

            // Auto off makes the story stop on the jumped-to text.
            Novel.Instance.SetAuto(false, 0);
            Novel.Instance.PlayInline("[jump file=\"data/novel/01-01\" target=*meet]", string.Empty, null);
            Until(() => Shows("わたしのノート。"));
            Assert.Equal("data/novel/01-01", User.sNovelSaveText);
        }

        [Fact]
        public void ImportSplicesAnotherFileIn()
        {
            Boot();
            Run("[import file=\"data/novel/define/chara\"][chara_show name=fi face=\"hcg-05-03\" time=\"0\"]");
            Assert.NotNull(Find("/gm(Clone)/ui01/novel/chara/fi/face"));
        }

        [Fact]
        public void AnInvalidScriptEndsAtOnceWithItsCallback()
        {
            Boot();
            bool bEnd = false;
            // A rejected script returns true and calls its callback before returning.
            Assert.True(Novel.Instance.PlayInline("[var name=a", string.Empty, () => bEnd = true));
            Assert.True(bEnd);
            Run("[var name=b value=1]");
            Assert.Equal("1", Novel.GetNovelVal("b"));
        }
    }
}
