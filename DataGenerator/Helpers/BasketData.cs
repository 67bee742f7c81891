/*
 * Holds a row count and a list of result strings, with no logic of its own.
 */
using System.Collections.Generic;

namespace DataGenerator.Helpers {
   public class BasketData {

      #region Properties
      public int NumberOfRows { get; set; }
      public List<string> Results { get; set; }
      #endregion
   }
}
