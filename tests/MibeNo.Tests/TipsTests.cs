/*
 * Builds three levels in a fresh LevelsManager, then assembles tip definitions and conditions by
 * setting their private fields directly. Each test wraps the tips in a TipsDefinitions and a
 * TipsProvider on a new GameObject and checks what Fetch returns for a given level. Seeding Random
 * keeps the weighted picks repeatable. One test instead reads the provider from the host's own
 * scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ValvaZa.Tips;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// The tips shown on the death screen: TipsProvider over the scene's TipsDefinitions and the
    /// main levels in LevelsManager.
    /// </summary>
    public class TipsTests : EngineTest
    {
        private readonly Level[] levels;
        private readonly LevelsManager levelsManager;

        public TipsTests()
        {
            // The order passed to SetLevels gives each level its place, so "Level 1" counts as
            // being after "Level 0" for a minimum-level condition.
            levels = Enumerable.Range(0, 3).Select(i => new GameObject($"Level {i}").AddComponent<CasualLevel>()).ToArray<Level>();
            levelsManager = new GameObject("Levels").AddComponent<LevelsManager>();
            levelsManager.SetLevels(levels);
        }

        private static TipDefinition Tip(int importance, params TipCondition[] conditions)
        {
            var tip = new TipDefinition();
            Set(tip, "importance", importance);
            Set(tip, "conditions", conditions.ToList());
            return tip;
        }

        /// <summary>
        /// Both sub-conditions are always filled in; typeName alone decides which of them the
        /// condition is judged by.
        /// </summary>
        private static TipCondition Condition(string typeName, Level minimumLevel = null, params Level[] onlyOnLevels)
        {
            var condition = new TipCondition();
            Set(condition, "conditionTypeName", typeName);
            Set(condition, "minimumLevelCondition", Set(new TipMinimumLevelCondition(), "minimumLevel", minimumLevel));
            Set(condition, "onlyOnLevelsCondition", Set(new TipOnlyOnLevelsCondition(), "levels", onlyOnLevels));
            return condition;
        }

        /// <summary>
        /// Each call makes a new GameObject, so every provider starts with no tip marked as just
        /// shown.
        /// </summary>
        private TipsProvider Provider(params TipDefinition[] tips)
        {
            var definitions = new GameObject("Tips").AddComponent<TipsDefinitions>();
            Set(definitions, "tipsDefinitions", tips.ToList());
            var provider = definitions.gameObject.AddComponent<TipsProvider>();
            Set(provider, "tipsDefinitions", definitions);
            Set(provider, "levelsManager", levelsManager);
            return provider;
        }

        [Fact]
        public void TheHostsSceneHasATipForTheDeathScreenOnEveryLevel()
        {
            StartHost();
            GameManager game = GameManager.Instance;
            var provider = Get<TipsProvider>(game, "tipsProvider");

            // Every level of every chapter must get a tip.
            Assert.All(game.Chapters.SelectMany(x => x.GetLevels()), level => Assert.NotNull(provider.Fetch(level)));
        }

        [Fact]
        public void PicksOnlyTipsWhoseConditionsHoldWeightedByOnePlusImportance()
        {
            TipDefinition plain = Tip(0);
            TipDefinition important = Tip(2, Condition(nameof(TipOnlyOnLevelsCondition), null, levels[1]));
            TipDefinition elsewhere = Tip(5, Condition(nameof(TipOnlyOnLevelsCondition), null, levels[2]));
            Random.InitState(1234);

            var picks = new Dictionary<TipDefinition, int> { [plain] = 0, [important] = 0, [elsewhere] = 0 };
            // A fresh provider on each pass keeps the no-repeat rule from skewing the counts. The
            // weights are plain 1 and important 1+2=3, and elsewhere is ruled out on levels[1].
            // That puts important at 3/4 of 800, about 600, with 40 of slack either way.
            for (int i = 0; i < 800; i++)
            {
                picks[Provider(plain, important, elsewhere).Fetch(levels[1])]++;
            }

            Assert.Equal(0, picks[elsewhere]);
            Assert.InRange(picks[important], 560, 640);
        }

        [Fact]
        public void TipJustShownIsNotShownAgainWhileAnotherQualifies()
        {
            // With only two tips, the no-repeat rule forces them to alternate, even though
            // importance 9 would otherwise win nearly every pick.
            TipDefinition first = Tip(0);
            TipDefinition second = Tip(9);
            TipsProvider provider = Provider(first, second);
            Random.InitState(99);

            TipDefinition[] shown = Enumerable.Range(0, 6).Select(_ => provider.Fetch(levels[0])).ToArray();

            for (int i = 1; i < shown.Length; i++)
            {
                Assert.NotSame(shown[i - 1], shown[i]);
            }
        }

        [Theory]
        [InlineData("", false)]
        [InlineData("NoSuchCondition", false)]
        [InlineData(nameof(TipMinimumLevelCondition), true)]
        public void ConditionWithoutAKnownTypeRulesTheTipOutAndMinimumLevelCountsFromItsPlace(string typeName, bool metOnMinimum)
        {
            // levels[0] comes before the minimum, so it never gets the tip. An empty or unknown
            // type name rules the tip out on levels[1] and levels[2] as well.
            TipCondition fromLevel1 = Condition(typeName, levels[1]);

            Assert.Null(Provider(Tip(0, fromLevel1)).Fetch(levels[0]));
            Assert.Equal(metOnMinimum, Provider(Tip(0, fromLevel1)).Fetch(levels[1]) != null);
            Assert.Equal(metOnMinimum, Provider(Tip(0, fromLevel1)).Fetch(levels[2]) != null);
        }
    }
}
