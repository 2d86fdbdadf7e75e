/*
 * Runs DynamicInvoke against a class in this test assembly, loaded by its file path. The test
 * covers construction, setting and reading instance and static properties, and a method call.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Xunit;

namespace ObvoFen.Tests
{
    public class SoftwareQuery
    {
        public SoftwareQuery(string url) { Url = url; }

        public string Url { get; }
        public string ProductNumber { get; set; }
        public static string Client { get; set; }

        public string Describe(string language, string country)
        {
            return ProductNumber + "/" + language + "-" + country;
        }
    }

    public class DynamicInvokeTests
    {
        [Fact]
        public void CreatesSetsReadsAndCallsByNameFromTheAssemblyPath()
        {
            string path = typeof(SoftwareQuery).Assembly.Location;
            string type = typeof(SoftwareQuery).FullName;

            // With no member name, the object[] is passed as the constructor's arguments, here the
            // one url.
            object query = DynamicInvoke.Invoke(path, type, null, new object[] { "https://updates.invalid" });
            DynamicInvoke.Invoke(path, type, "ProductNumber", "K7S37A", query);
            // Without an object, static binding is used, so the static Client property is found
            // and set.
            DynamicInvoke.Invoke(path, type, "Client", "suite");

            // A null value and a false isSetter make this a read of Url.
            Assert.Equal("https://updates.invalid", DynamicInvoke.Invoke(path, type, "Url", null, query, true, false));
            // Describe is not a property, so it is called by name with en and US, giving
            // K7S37A/en-US.
            Assert.Equal("K7S37A/en-US", DynamicInvoke.Invoke(path, type, "Describe", new object[] { "en", "US" }, query));
            Assert.Equal("suite", DynamicInvoke.Invoke(path, type, "Client"));
        }
    }
}
