/*
 * Replicated team actor whose name, colour and score are sent reliably and in sequence. On
 * creation it adds itself to its owner's GameState.TeamList and on destruction removes itself, so
 * its owner must be a GameState.
 */
using dalbeVia;
using dalbeVia.Core;
using dalbeVia.Graphics;
using dalbeVia.Net.Replication;
using System;
using System.Collections.Generic;

namespace Cuby
{
	public class Team : Actor, IComparable
	{
		[NetVariable(SendType = ENetSendType.ReliableSequenced)]
		public string Name { get; set; }
		[NetVariable(SendType = ENetSendType.ReliableSequenced)]
		public Color Color { get; set; }
		[NetVariable(SendType = ENetSendType.ReliableSequenced)]
		public int Score { get; set; }

		public Team() { }
		public Team(string InName, Color InColor)
		{
			Name = InName;
			Color = InColor;
		}
		/// <summary>
		/// Returns 1 when the other team scores more, so sorting puts higher scores first; a
		/// non-Team argument also yields 1.
		/// </summary>
		public int CompareTo(object InObject)
		{
			if (!(InObject is Team tempTeam) || tempTeam.Score > Score)
			{
				return 1;
			}
			else if (tempTeam.Score < Score)
			{
				return -1;
			}
			return 0;
		}

		protected override void Created()
		{
			base.Created();
			(Owner as GameState).TeamList.Add(this);
		}
		protected override void Destroyed()
		{
			base.Destroyed();
			(Owner as GameState).TeamList.Remove(this);
		}
	}
}
