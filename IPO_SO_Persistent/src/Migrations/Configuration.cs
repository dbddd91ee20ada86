/*
 * Sets up Entity Framework migrations for IpoContext, with no seed data.
 */
namespace IPO_SO_Persistent.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<IpoContext>
    {
        public Configuration()
        {
            // Lets model changes update the schema without hand-written migration classes.
            AutomaticMigrationsEnabled = true;
        }

        protected override void Seed(IpoContext context)
        {
        }
    }
}
