/*
 * Empty abstract base class for the data-access classes; it declares no members.
 */
using Microsoft.EntityFrameworkCore;

namespace DataGenerator.DataAccess.Common
{
    public abstract class BaseDal
    {
    }
}
