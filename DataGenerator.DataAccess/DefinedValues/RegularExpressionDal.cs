/*
 * Data access for RegularExpression records, using only the inherited CRUD and name-check methods.
 */
using DataGenerator.DataAccess.Common;
using DataGenerator.DataAccess.Models;
using Microsoft.EntityFrameworkCore;
using static System.String;

namespace DataGenerator.DataAccess.DefinedValues
{
    public class RegularExpressionDal : CrudNameDal<RegularExpression>
    {
    }
}
