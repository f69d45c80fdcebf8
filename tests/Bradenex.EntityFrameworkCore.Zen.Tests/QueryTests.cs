/*
 * Checks that common LINQ query shapes (filters, ordering, paging, Include, counts, string
 * concatenation and arithmetic) return the expected rows, and that values of every mapped CLR type
 * round-trip. The class fixture seeds the "Query" database once and the tests only read from it.
 * The type test uses a database of its own.
 */
namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class QueryTests : IClassFixture<QueryTests.Fixture>
{
    public class Fixture
    {
        public Fixture()
        {
            using var context = BlogContext.Create("Query");
            // Blog i gets Rating 1.5·i (1.5 to 7.5), a Created date in month i and i posts, so
            // there are 15 posts. The tests expect ids 1 to 5 in the order of adding.
            for (var i = 1; i <= 5; i++)
            {
                context.Add(new Blog
                {
                    Name = "Blog" + i,
                    Rating = i * 1.5,
                    Created = new DateTime(2024, i, 10),
                    Posts = Enumerable.Range(1, i).Select(p => new Post { Title = $"Post {i}.{p}" }).ToList()
                });
            }

            context.SaveChanges();
        }
    }

    private readonly BlogContext _context = new("Query");

    public QueryTests(Fixture _)
    {
    }

    [Fact]
    public void Filters_ordering_paging_include_and_projections_return_the_rows_asked_for()
    {
        // A rating above 3 keeps blogs 3, 4 and 5 (ratings 4.5, 6 and 7.5).
        var names = _context.Blogs.Where(b => b.Rating > 3).OrderByDescending(b => b.Name).Select(b => b.Name).ToList();
        Assert.Equal(["Blog5", "Blog4", "Blog3"], names);

        var page = _context.Blogs.OrderBy(b => b.Id).Skip(1).Take(2).Select(b => b.Id).ToList();
        Assert.Equal([2, 3], page);

        var withPosts = _context.Blogs.Include(b => b.Posts).Single(b => b.Name == "Blog3");
        Assert.Equal(3, withPosts.Posts.Count);

        var counts = _context.Blogs.OrderBy(b => b.Id).Select(b => new { b.Name, Count = b.Posts.Count }).ToList();
        Assert.Equal([1, 2, 3, 4, 5], counts.Select(c => c.Count));
        Assert.Equal(15, _context.Posts.Count());
    }

    [Fact]
    public void Skip_alone_skips_the_rows()
    {
        Assert.Equal([4, 5], _context.Blogs.OrderBy(b => b.Id).Skip(3).Select(b => b.Id).ToList());
        // Skip without Take is expected as OFFSET behind a LIMIT of int.MaxValue.
        Assert.Contains("LIMIT 2147483647 OFFSET", _context.Blogs.OrderBy(b => b.Id).Skip(3).ToQueryString());
    }

    [Fact]
    public void Plus_joins_texts_and_adds_numbers()
    {
        // The post count is appended to the text, giving "Blog1:1" instead of a numeric sum.
        Assert.Equal(["Blog1:1", "Blog2:2"], _context.Blogs.OrderBy(b => b.Id).Take(2).Select(b => b.Name + ":" + b.Posts.Count).ToList());

        var bang = "!";
        Assert.Equal(1, _context.Blogs.Count(b => b.Name + bang == "Blog3!"));
        // For Blog2 the result is 3.0 × 2 + 1 − 2 = 5.0, mixing the double rating with the int id.
        Assert.Equal(5.0, _context.Blogs.Where(b => b.Name == "Blog2").Select(b => b.Rating * 2 + 1 - b.Id).Single());
    }

    [Fact]
    public void Every_mapped_clr_type_comes_back_unchanged()
    {
        using var context = BlogContext.Create("Types");
        var row = new AllTypes
        {
            Long = long.MaxValue,
            Short = short.MinValue,
            Byte = 255,
            SByte = -128,
            Bool = true,
            Double = 1.25e100,
            Float = 3.5f,
            Decimal = 1234567.89m,
            DateTime = new DateTime(2024, 2, 29, 13, 14, 15, 123),
            DateTimeOffset = new DateTimeOffset(2024, 2, 29, 13, 14, 15, TimeSpan.FromHours(2)),
            TimeSpan = new TimeSpan(0, 21, 30, 5),
            Guid = Guid.NewGuid(),
            String = "O'Neil ünïcode",
            Bytes = [1, 2, 3, 255]
        };
        context.Add(row);
        context.SaveChanges();

        // A second context reads the row from the database instead of getting the first context's
        // tracked instance.
        using var other = new BlogContext("Types");
        var read = other.AllTypes.Single(t => t.Guid == row.Guid && t.DateTime == row.DateTime && t.Bool);
        Assert.Equivalent(row, read, strict: true);

        // The same values as literals in the SQL.
        var literal = other.AllTypes.Where(t => t.Long == long.MaxValue && t.Short == short.MinValue && t.Byte == 255
            && t.Float == 3.5f && t.DateTime > new DateTime(2024, 2, 29) && t.String == "O'Neil ünïcode").Select(t => t.Id);
        // In this query the values are SQL literals instead of parameters, so the apostrophe in
        // the string and the byte 255 must be written correctly in the SQL itself.
        Assert.Equal([row.Id], literal.ToList());
        Assert.Contains("CAST(255 AS utinyint)", literal.ToQueryString());

        // A text longer than the parameter size of the unbounded type is stored whole.
        var longText = new AllTypes { String = new string('z', 5000) };
        // The 5000-character text is longer than the parameter size of the unbounded string type.
        context.Add(longText);
        context.SaveChanges();
        Assert.Equal(longText.String, other.AllTypes.Single(t => t.Id == longText.Id).String);
    }
}
