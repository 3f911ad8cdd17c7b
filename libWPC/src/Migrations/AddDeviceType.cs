/*
 * Migration 002_AddDeviceType for WPCDatabase adds an int Type column to the Devices table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace libWPC.Migrations
{
	[DbContext(typeof(Data.WPCDatabase))]
	[Migration("002_AddDeviceType")]
	public class AddDeviceType : Migration
	{
		protected override void BuildTargetModel(ModelBuilder modelBuilder)
		{
			modelBuilder.HasAnnotation("ProductVersion", "2.0.1-rtm-125");
		}

		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// Existing rows receive the default 0, which the non-null column requires.
			migrationBuilder.AddColumn<int>(
				name: "Type",
				table: "Devices",
				nullable: false,
				defaultValue: 0
			);
		}

		/// <summary>
		/// Down is empty, so rolling back leaves the Type column in place.
		/// </summary>
		protected override void Down(MigrationBuilder migrationBuilder)
		{
		}
	}
}
