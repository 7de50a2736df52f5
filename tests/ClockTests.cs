using UnityEngine;
using ValnoNor.Games.Common.UI;
using Xunit;

namespace Tests
{
	/// <summary>The circular countdown clock, which no scene of the build shows: the clock is called directly.</summary>
	public class ClockTests : HostTest
	{
		[Fact]
		public void ASecondCountdownShowsBothHalvesFromTheStartAgain()
		{
			CircularClock clock = new GameObject("Clock").AddComponent<CircularClock>();
			Engine.Step();
			clock.StartTimer(1f);
			Engine.Run(1.2f);

			clock.StartTimer(1f);
			Engine.Run(0.2f);
			Transform left = clock.transform.Find("half_left"), right = clock.transform.Find("half_right");
			Assert.True(left.gameObject.activeSelf && right.gameObject.activeSelf);
			Assert.Equal(0f, left.eulerAngles.z);
		}
	}
}
