/*
 * Enums shared by the affectors: what a scaled effect scales by, the kind of week, and how often
 * an effect runs.
 */
using RimWorld;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace MoonWeeks
{
	#pragma warning disable CA1819
	#pragma warning disable IDE1006
	
	public enum ScaleRule
	{
		ColonyAgeInDays = 0,
		ColonyWealth = 1,
		NumberOfColonists = 2,
		RaidPower = 3,
		GameDifficulty = 4
	}

	public enum WeekKind
	{		
		Neutral = 0, Good = 1, Bad = 2,
	}

	public enum ExecutionType
	{
		Once = 0,
		EveryXHours = 1,
		Permanent = 2
	}

	#pragma warning restore IDE1006
	#pragma warning restore CA1819
}
