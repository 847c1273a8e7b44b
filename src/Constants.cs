/*
 * Integer-backed enums listing the contract kinds for play and the gender choices.
 */
using UnityEngine;

public enum CONTRACT : int
{
	LOWTRICKCOUNT,
	LOWHEARTSCOUNT,
	LOWKINGANDJACKCOUNT,
	LOWQUEENCOUNT,
	NOKINGOFHEARTS,
	NOSPECIFICTRICK,
	TRUMP,
};

public enum GENDER : int
{
	MALE,
	FEMALE,
	OTHER,
	NEUTRAL,
	ALL
};
