/*
 * Keeps at most one unlock challenge per level, pairing a keychain with a predicate over the
 * level's stats. RegisterChallenge fills the dictionary, and CheckChallenge later tests a finished
 * level's stats against it. The result is "not available", "success" (after the keychain is
 * notified) or "failure".
 */
using System;
using System.Collections.Generic;

public class ChallengeHandler : IChallengeHandler {
	private Dictionary<Level, (Keychain unlockChallenge, Func<LevelStats, bool> checkUnlockCondition)> registeredChallenges = new Dictionary<Level, (Keychain unlockChallenge, Func<LevelStats, bool> checkUnlockCondition)>();
	public CheckResult CheckChallenge(Level level, LevelStats levelStats) {
		// A level with no registration, a keychain that is already unlocked, or one that cannot be
		// unlocked yet all give ChallengeNotAvailable with a null keychain, so callers must
		// null-check ChallengeKeychain in that case.
		if (!registeredChallenges.ContainsKey(level) || registeredChallenges[level].unlockChallenge.Unlocked || !registeredChallenges[level].unlockChallenge.CanBeUnlocked) {
			return new CheckResult(CheckStatus.ChallengeNotAvailable, null);
		}
		if (registeredChallenges[level].checkUnlockCondition(levelStats)) {
			// The keychain is notified only when the predicate passes, and only while it is still
			// locked and unlockable.
			registeredChallenges[level].unlockChallenge.NotifyUnlockConditionMet();
			return new CheckResult(CheckStatus.ChallengeSuccess, registeredChallenges[level].unlockChallenge);
		}
		return new CheckResult(CheckStatus.ChallengeFailure, registeredChallenges[level].unlockChallenge);
	}
	
	public Keychain GetChallengeKeychain(Level level) {
		if (!registeredChallenges.ContainsKey(level)) {
			return null;
		}
		return registeredChallenges[level].unlockChallenge;
	}

	public void RegisterChallenge(Level level, Keychain keychain, Func<LevelStats, bool> checkUnlockCondition) {
		// Dictionary.Add throws ArgumentException if the level is already registered, so a second
		// challenge cannot replace the first.
		registeredChallenges.Add(level, (keychain, checkUnlockCondition));
	}

	public class CheckResult {
		public CheckStatus Status { get; }
		public Keychain ChallengeKeychain { get; }
		
		public CheckResult(CheckStatus checkStatus, Keychain challengeKeychain) {
			Status = checkStatus;
			ChallengeKeychain = challengeKeychain;
		}
	}

	public enum CheckStatus {
		ChallengeNotAvailable,
		ChallengeSuccess,
		ChallengeFailure
	}
}
