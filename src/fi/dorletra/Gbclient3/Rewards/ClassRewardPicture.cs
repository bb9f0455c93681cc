/*
 * Serializable records for a reward level (level, image, times seen) and an animal image placed at
 * x, y.
 */
using System;
using UnityEngine;

namespace fi.dorletra.Gbclient3.Rewards
{
	[Serializable]
	public class RewardLevel
	{
		public string level;

		public string image;

		public int seenTimes;
	}

	[Serializable]
	public class Animal
	{
		public string image;

		public double x;

		public double y;
	}
}
