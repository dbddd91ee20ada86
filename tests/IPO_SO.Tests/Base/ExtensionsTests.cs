using System;
using EdExtensions;
using Xunit;

namespace IPO_SO.Tests.Base {
  public class ExtensionsTests {
    [Fact]
    public void RootMessageIsTheInnermost() {
      var ex = new AggregateException(new InvalidOperationException("outer", new ArgumentException("root")));
      Assert.Equal("root", ex.GetRootMessage());
    }
  }
}
