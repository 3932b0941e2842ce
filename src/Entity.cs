/*
 * Declares two Entity Framework contexts, each bound to its own named connection string in
 * App.config: one exposes the vw_vehiculosXUsuario view, the other the GPS_Last and GPS_History
 * tables.
 */
namespace ComponenteBroker
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class ms03Entity : DbContext
    {

        public ms03Entity()
            : base("name=ms03Entity")
        {
        }

        public virtual DbSet<vw_vehiculosXUsuario> vw_vehiculosXUsuario { get; set; }


        /// <summary>
        /// Throwing here makes the context depend on the model described by its connection string,
        /// so any attempt to build a Code First model fails.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    }
    public partial class ms03Entities : DbContext
    {
        public ms03Entities()
            : base("name=ms03Entities")
        {
        }

        public virtual DbSet<GPS_Last> GPS_Last { get; set; }
        public virtual DbSet<GPS_History> GPS_History { get; set; }


        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    }
}
