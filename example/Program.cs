// A short tour of the Zen provider: a database is made, filled, queried, changed and emptied.
using Microsoft.EntityFrameworkCore;

// The database files go in a folder under the system temp path. The connection string names the
// Shop database and that folder as DbFileDirectoryPath.
var folder = Path.Combine(Path.GetTempPath(), "zen-example");
using (var db = new ShopContext($"Database Name=Shop;DbFileDirectoryPath={folder}"))
{
    // Deleting first makes every run start empty; without it, EnsureCreated would leave an
    // existing database and its old rows untouched.
    db.Database.EnsureDeleted();
    db.Database.EnsureCreated();

    // Hammer and Saw share one Category instance, so SaveChanges inserts Tools once and gives both
    // products its key. Glue gets a separate Crafts category.
    var tools = new Category { Name = "Tools" };
    db.Products.AddRange(
        new Product { Name = "Hammer", Price = 12.50m, Category = tools },
        new Product { Name = "Saw", Price = 24.00m, Category = tools },
        new Product { Name = "Glue", Price = 3.20m, Category = new Category { Name = "Crafts" } });
    db.SaveChanges();

    // Without Include, Category would stay null and the print line would throw. The order by Price
    // is Glue 3.20, Hammer 12.50, then Saw 24.00.
    foreach (var product in db.Products.Include(p => p.Category).OrderBy(p => p.Price))
    {
        Console.WriteLine($"{product.Id}: {product.Name} ({product.Category.Name}) {product.Price}");
    }

    // With prices 12.50, 24.00 and 3.20, the list holds HAMMER and GLUE. There is no OrderBy, so
    // their order is not fixed.
    var cheap = db.Products.Where(p => p.Price < 20m).Select(p => p.Name.ToUpper()).ToList();
    Console.WriteLine("Under 20: " + string.Join(", ", cheap));

    // Single throws if no product, or more than one, has the name. The tracked change to Saw's
    // price and the Remove of Glue are both sent by the one SaveChanges below.
    var saw = db.Products.Single(p => p.Name == "Saw");
    saw.Price = 19.99m;
    db.Products.Remove(db.Products.Single(p => p.Name == "Glue"));
    db.SaveChanges();

    // After Glue is removed, this prints Tools with 2 products and Crafts with 0, because the
    // category itself is not deleted.
    foreach (var category in db.Categories.Select(c => new { c.Name, Count = c.Products.Count }))
    {
        Console.WriteLine($"{category.Name}: {category.Count} product(s)");
    }

    // Reading the price back from the database shows the update was stored; it prints 19.99.
    Console.WriteLine("Saw now costs " + db.Products.Where(p => p.Name == "Saw").Select(p => p.Price).Single());
}

public class ShopContext(string connectionString) : DbContext
{
    public DbSet<Category> Categories => Set<Category>();

    public DbSet<Product> Products => Set<Product>();

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseZen(connectionString);

    /// <summary>
    /// Precision 10 and scale 2 allow up to ten digits, two of them after the decimal point.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
        => modelBuilder.Entity<Product>().Property(p => p.Price).HasPrecision(10, 2);
}

public class Category
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public List<Product> Products { get; set; } = [];
}

public class Product
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public decimal Price { get; set; }

    /// <summary>
    /// By convention this is the foreign key to Category. Because it is a non-nullable int, the
    /// relationship is required.
    /// </summary>
    public int CategoryId { get; set; }

    /// <summary>
    /// The null-forgiving default only silences the compiler; the property stays null unless the
    /// category is loaded or assigned.
    /// </summary>
    public Category Category { get; set; } = null!;
}
