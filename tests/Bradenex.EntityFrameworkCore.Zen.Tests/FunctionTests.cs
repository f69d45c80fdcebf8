/*
 * Checks that method calls inside LINQ queries (string, math, date, conversion and EF.Functions
 * calls) run in the database and give the results .NET would give. A class fixture seeds the
 * "Functions" database once with one blog and one empty AllTypes row. Each test reads that blog
 * through Query, which runs a projection and expects exactly one row.
 */
namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class FunctionTests : IClassFixture<FunctionTests.Fixture>
{
    public class Fixture
    {
        public Fixture()
        {
            using var context = BlogContext.Create("Functions");
            context.Add(new Blog { Name = "  Zen Blog ", Rating = -2.5, Created = new DateTime(2023, 11, 30, 8, 0, 0) });
            context.Add(new AllTypes());
            context.SaveChanges();
        }
    }

    /// <summary>
    /// Each test gets its own context on the database the fixture filled. xUnit builds the fixture
    /// before the first test instance, so the rows are already there.
    /// </summary>
    private readonly BlogContext _context = new("Functions");

    public FunctionTests(Fixture _)
    {
    }

    /// <summary>
    /// Single throws unless the query yields exactly one row, which holds because the fixture adds
    /// a single blog.
    /// </summary>
    private T Query<T>(System.Linq.Expressions.Expression<Func<Blog, T>> selector)
        => _context.Blogs.Select(selector).Single();

    [Fact]
    public void ToString_NewGuid_Position_and_IsDate_run_in_the_database()
    {
        Assert.Equal("1", Query(b => b.Id.ToString()));
        Assert.Equal("-2.5", Query(b => b.Rating.ToString()));
        // The fixture's only AllTypes row has a null NullableInt, and the expected count of 1
        // means the comparison keeps that row instead of dropping it as a plain SQL comparison
        // with null would.
        Assert.Equal(1, _context.AllTypes.Count(t => t.NullableInt.ToString() != "5"));
        Assert.NotEqual(Guid.Empty, Query(b => Guid.NewGuid()));
        // Position counts from 1. In "  Zen Blog " the two leading spaces, "Zen" and a space come
        // first, so "Blog" starts at 7, and a text that is not found gives 0.
        Assert.Equal(7, Query(b => EF.Functions.Position(b.Name, "Blog")));
        Assert.Equal(0, Query(b => EF.Functions.Position(b.Name, "none")));
        Assert.True(Query(b => EF.Functions.IsDate(b.Created.ToString())));
        Assert.False(Query(b => EF.Functions.IsDate(b.Name)));
    }

    [Fact]
    public void Position_needs_a_column_to_search_in()
    {
        // The text to search in comes first, and here it is a literal instead of a column, so the
        // translation throws when Single runs the query.
        var error = Assert.Throws<InvalidOperationException>(() => Query(b => EF.Functions.Position("text", b.Name)));
        Assert.Contains("must be a column", error.Message);
    }

    [Fact]
    public void The_DateDiff_functions_count_boundaries()
    {
        // The functions count boundaries crossed, not whole units elapsed. From the seeded Created
        // value to end, one year start, two month starts and 33 midnights are crossed, though less
        // than a full year passes.
        var end = new DateTime(2024, 1, 2);
        Assert.Equal(1, Query(b => EF.Functions.DateDiffYear(b.Created, end)));
        Assert.Equal(2, Query(b => EF.Functions.DateDiffMonth(b.Created, end)));
        Assert.Equal(33, Query(b => EF.Functions.DateDiffDay(b.Created, end)));
    }

    [Fact]
    public void String_translations_give_the_dotnet_results()
    {
        // The leading and trailing spaces take part in the comparisons. StartsWith("  Z") and
        // EndsWith("g ") match, while StartsWith("Zen") and EndsWith("Blog") on the next line
        // match nothing.
        Assert.Equal(["Zen"], _context.Blogs.Where(b => b.Name.Contains("Blog") && b.Name.StartsWith("  Z") && b.Name.EndsWith("g ")).Select(b => "Zen").ToList());
        Assert.Empty(_context.Blogs.Where(b => b.Name.StartsWith("Zen") || b.Name.EndsWith("Blog")));
        Assert.Equal("  ZEN BLOG ", Query(b => b.Name.ToUpper()));
        Assert.Equal("  zen blog ", Query(b => b.Name.ToLower()));
        Assert.Equal("Zen Blog", Query(b => b.Name.Trim()));
        // Substring takes a 0-based start as in .NET: index 2 skips the two spaces and 3
        // characters give "Zen". Length counts all 11 characters, spaces included.
        Assert.Equal("Zen", Query(b => b.Name.Substring(2, 3)));
        Assert.Equal("  Zen Post ", Query(b => b.Name.Replace("Blog", "Post")));
        Assert.Equal(11, Query(b => b.Name.Length));
    }

    [Fact]
    public void Math_translations_give_the_dotnet_results()
    {
        // Rating is -2.5, so these cover negative values: Ceiling gives -2 and Floor -3. -2.5 +
        // 3.8 rounds to 1.3 at one digit, -2.5 + 6.4 = 3.9 rounds to 4, and -2.5 + 4.75 = 2.25 has
        // the root 1.5.
        Assert.Equal(2.5, Query(b => Math.Abs(b.Rating)));
        Assert.Equal(-2.0, Query(b => Math.Ceiling(b.Rating)));
        Assert.Equal(-3.0, Query(b => Math.Floor(b.Rating)));
        Assert.Equal(1.3, Query(b => Math.Round(b.Rating + 3.8, 1)));
        Assert.Equal(4.0, Query(b => Math.Round(b.Rating + 6.4)));
        Assert.Equal(6.25, Query(b => Math.Pow(b.Rating, 2)));
        Assert.Equal(1.5, Query(b => Math.Sqrt(b.Rating + 4.75)));
    }

    [Fact]
    public void DateTime_translations_give_the_dotnet_results()
    {
        var created = new DateTime(2023, 11, 30, 8, 0, 0);
        Assert.Equal(created.AddYears(1), Query(b => b.Created.AddYears(1)));
        Assert.Equal(created.AddMonths(3), Query(b => b.Created.AddMonths(3)));
        Assert.Equal(created.AddDays(2), Query(b => b.Created.AddDays(2)));
        Assert.Equal(created.AddHours(20), Query(b => b.Created.AddHours(20)));
        Assert.Equal(created.AddMinutes(-5), Query(b => b.Created.AddMinutes(-5)));
        Assert.Equal(created.AddSeconds(30), Query(b => b.Created.AddSeconds(30)));
        Assert.Equal((2023, 11, 30), Query(b => ValueTuple.Create(b.Created.Year, b.Created.Month, b.Created.Day)));
        // DateTime.Now is read from the database clock, so the test only asks that it be within a
        // minute of the local clock.
        Assert.InRange(Query(b => DateTime.Now), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void Convert_translations_give_the_dotnet_results()
    {
        // -2.5 + 0.5 is exactly -2.0, so the conversion needs no rounding rule.
        Assert.Equal(-2, Query(b => Convert.ToInt32(b.Rating + 0.5)));
        Assert.Equal(12L, Query(b => Convert.ToInt64("12")));
        Assert.Equal(1.0, Query(b => Convert.ToDouble(b.Id)));
        Assert.Equal(-2.5m, Query(b => Convert.ToDecimal(b.Rating)));
        Assert.Equal("1", Query(b => Convert.ToString(b.Id)));
        // ToQueryString shows the SQL without running it, and conversion to text is written as
        // CONVERT with SQL_CHAR.
        Assert.Contains("CONVERT(\"b\".\"Id\", SQL_CHAR)", _context.Blogs.Select(b => Convert.ToString(b.Id)).ToQueryString());
    }
}
