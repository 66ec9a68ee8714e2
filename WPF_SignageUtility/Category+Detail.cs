/*
 * Builds a two-level tree from nested Hashtables. Each key of the outer table becomes a
 * SubCategory of the Category, and each entry of the inner tables becomes one Detail. Items come
 * in Hashtable enumeration order, not insertion order.
 */
using System.Collections;
using System.Collections.Generic;

namespace WPF_SignageUtility
{
    public class Category
    {
        public Category(string categoryName, Hashtable ht)
        {
            CategoryName = categoryName;
            SubCategories = new List<SubCategory>();

            // Every key must be a string, or the foreach cast throws. Each value is read as a
            // Hashtable.
            foreach (string key in ht.Keys)
            {
                Hashtable hash = ht[key] as Hashtable;
                SubCategories.Add(new SubCategory(key, hash));
            }
        }
        public string CategoryName { get; set; }
        public List<Detail> Details { get; set; }
        public List<SubCategory> SubCategories { get; set; }
    }

    public class SubCategory
    {
        public SubCategory(string subCategoryName, Hashtable ht)
        {
            SubCategoryName = subCategoryName;
            Details = new List<Detail>();

            // Inner keys only drive the loop. Each value must be an ArrayList with at least two
            // elements: the first becomes Name, and the second fills both Info and Status.
            foreach (string key in ht.Keys)
            {
                ArrayList ar = ht[key] as ArrayList;
                Details.Add(new Detail(ar[0].ToString(), ar[1].ToString(), ar[1].ToString()));
            }
        }

        public string SubCategoryName { get; set; }
        public List<Detail> Details { get; set; }
    }

    public class Detail
    {
        public Detail(string name, string info, string status)
        {
            Name = name;
            Info = info;
            Status = status;
            Tip = status;
        }

        public string Name { get; set; }
        public string Info { get; set; }
        public string Status { get; set; }
        public string Tip { get; set; }
    }
}
