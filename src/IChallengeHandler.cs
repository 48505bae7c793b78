/*
 * Registers a level challenge whose unlock test runs on level stats.
 */
using System;

public interface IChallengeHandler
{
    public void RegisterChallenge(Level level, Keychain keychain, Func<LevelStats, bool> checkUnlockCondition);
}
