/*
 * Attributes bind this migration entry to the DbModel context and give it its ordering identifier.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataGenerator.DataAccess;

namespace DataGenerator.DataAccess.Migrations
{
    [DbContext(typeof(DbModel))]
    [Migration("20170708173018_InitialCreate")]
    internal class InitialCreate
    {
    }
}
