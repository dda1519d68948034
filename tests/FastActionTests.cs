using System.Collections.Generic;
using TMPro;
using Xunit;

public class FastActionTests
{
    [Fact]
    public void CallsEachDelegateOnceInOrderAndForgetsRemovedOnes()
    {
        var calls = new List<string>();
        System.Action first = () => calls.Add("first");
        System.Action second = () => calls.Add("second");
        var action = new FastAction();
        action.Add(first);
        action.Add(second);
        action.Add(first);
        action.Call();
        action.Remove(first);
        action.Call();
        Assert.Equal(new[] { "first", "second", "second" }, calls);
    }
}
