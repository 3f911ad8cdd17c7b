/*
 * Registers the initial migration for WPCDatabase under the id "001_Initial". Up and Down are both
 * empty, so applying or reverting it changes no schema, and the target model carries a single
 * annotation and no entities.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

using libWPC.Data;

namespace libWPC.Migrations
{
    [DbContext(typeof(WPCDatabase))]
    [Migration("001_Initial")]
    public class Initial : Migration
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.1-rtm-125");
        }

        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
