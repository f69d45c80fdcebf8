/*
 * Pins the store types, SQL literals, identifier shortening and parameter names that the context's
 * relational services produce. Each test gets a service from a BlogContext built with "Mappings"
 * and compares its output with fixed strings. StoreType sends every facet combination through one
 * FindMapping call and returns null when no mapping matches.
 */
namespace Bradenex.EntityFrameworkCore.Zen.Tests;

public class TypeMappingTests
{
    /// <summary>
    /// xUnit builds the class anew for each test, so every test gets its own context.
    /// </summary>
    private readonly BlogContext _context = new("Mappings");

    /// <summary>
    /// Facets are passed by position, and the sixth facet is always left unset.
    /// </summary>
    private string? StoreType(Type type, string? storeType = null, bool key = false, bool? unicode = null, int? size = null, bool? fixedLength = null, int? precision = null, int? scale = null)
        => _context.GetService<IRelationalTypeMappingSource>().FindMapping(type, storeType, key, unicode, size, null, fixedLength, precision, scale)?.StoreType;

    [Fact]
    public void Strings_and_binaries_get_their_size_or_the_long_types()
    {
        Assert.Equal("nlongvarchar", StoreType(typeof(string)));
        Assert.Equal("varchar(100)", StoreType(typeof(string), unicode: false, size: 100));
        // Key strings get a bounded length instead of the long type: 126 for Unicode, 254 for
        // non-Unicode.
        Assert.Equal("nvarchar(126)", StoreType(typeof(string), key: true));
        Assert.Equal("varchar(254)", StoreType(typeof(string), key: true, unicode: false));
        // A fixed-length size above the limit is clamped, so a request for 5000 becomes
        // nchar(4000).
        Assert.Equal("nchar(4000)", StoreType(typeof(string), size: 5000, fixedLength: true));
        // Without fixedLength, an oversize non-Unicode string falls back to longvarchar.
        Assert.Equal("longvarchar", StoreType(typeof(string), unicode: false, size: 9000));
        // An explicit store type overrides the facet-based choice.
        Assert.Equal("nvarchar(20)", StoreType(typeof(string), "nvarchar(20)"));

        Assert.Equal("binary(16)", StoreType(typeof(byte[]), size: 16));
        Assert.Equal("binary(255)", StoreType(typeof(byte[]), key: true));
        Assert.Equal("binary(8000)", StoreType(typeof(byte[]), size: 9000, fixedLength: true));
        Assert.Equal("longvarbinary", StoreType(typeof(byte[])));
    }

    [Fact]
    public void Numbers_and_dates_get_the_zen_types()
    {
        Assert.Equal("decimal(18,2)", StoreType(typeof(decimal)));
        Assert.Equal("decimal(10,3)", StoreType(typeof(decimal), precision: 10, scale: 3));
        Assert.Equal("currency", StoreType(typeof(decimal), "currency"));
        Assert.Equal("timestamp2", StoreType(typeof(DateTime)));
        Assert.Equal("date", StoreType(typeof(DateTime), "date"));
        // Lookup by store name alone maps the identity types back to int, short and long.
        Assert.Equal([typeof(int), typeof(short), typeof(long)],
            new[] { "identity", "smallidentity", "bigidentity" }.Select(s => _context.GetService<IRelationalTypeMappingSource>().FindMapping(s)!.ClrType));
        Assert.Equal(["utinyint", "tinyint", "bit", "uniqueidentifier", "datetime", "time"],
            new[] { typeof(byte), typeof(sbyte), typeof(bool), typeof(Guid), typeof(DateTimeOffset), typeof(TimeSpan) }.Select(t => StoreType(t)));
        // A store type that does not fit the CLR type yields null, not a mapping.
        Assert.Null(StoreType(typeof(string), "integer"));
    }

    [Fact]
    public void Literals_are_written_as_zen_reads_them()
    {
        var source = _context.GetService<IRelationalTypeMappingSource>();

        // Fractional seconds are trimmed, so 500 ms is written as ".5".
        Assert.Equal("'2024-01-02 03:04:05.5'", source.FindMapping(typeof(DateTime))!.GenerateSqlLiteral(new DateTime(2024, 1, 2, 3, 4, 5, 500)));
        Assert.Equal("'2024-01-02 00:00:00'", source.FindMapping(typeof(DateTime))!.GenerateSqlLiteral(new DateTime(2024, 1, 2)));
        Assert.Equal("'2024-01-02'", source.FindMapping("date")!.GenerateSqlLiteral(new DateTime(2024, 1, 2, 3, 4, 5)));
        // Embedded quotes are doubled.
        Assert.Equal("'O''Neil'", source.FindMapping(typeof(string))!.GenerateSqlLiteral("O'Neil"));
        // Small integer literals are wrapped in CAST so the server reads the intended type.
        Assert.Equal("CAST(5 AS smallint)", source.FindMapping(typeof(short))!.GenerateSqlLiteral((short)5));
        Assert.Equal("CAST(7 AS utinyint)", source.FindMapping(typeof(byte))!.GenerateSqlLiteral((byte)7));
        Assert.Equal("1", source.FindMapping(typeof(bool))!.GenerateSqlLiteral(true));
    }

    [Fact]
    public void Identifiers_past_20_characters_are_shortened_with_a_stable_hash_and_parameters_are_marked()
    {
        var helper = _context.GetService<ISqlGenerationHelper>();

        // A name of exactly 20 characters is kept and only quoted.
        Assert.Equal("\"TwentyCharactersLong\"", helper.DelimitIdentifier("TwentyCharactersLong"));
        var shortened = helper.DelimitIdentifier("TwentyOneCharactersLo");
        // 22 is the two quotes plus "TwentyOne", an underscore and ten digits (9 + 1 + 10 = 20).
        Assert.Equal(22, shortened.Length);
        Assert.Matches("^\"TwentyOne_\\d{10}\"$", shortened);
        // The hash is stable, so equal inputs give equal names, while a one-character change gives
        // a different one.
        Assert.Equal(shortened, helper.DelimitIdentifier("TwentyOneCharactersLo"));
        Assert.NotEqual(shortened, helper.DelimitIdentifier("TwentyOneCharactersLx"));
        Assert.Throws<ArgumentException>(() => helper.DelimitIdentifier(" "));

        Assert.Equal("!!p0!!", helper.GenerateParameterName("p0"));
        // A name that is already marked is not marked twice.
        Assert.Equal("!!p0!!", helper.GenerateParameterName("!!p0!!"));
    }
}
