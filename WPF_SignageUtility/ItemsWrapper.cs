/*
 * BoxinItemsConverter creates IItemsWrapper types. DetailItemsWrapper adds no members and only
 * gives another type to pass as the converter parameter.
 */
using System.Collections;
using System.Collections.Generic;


namespace WPF_SignageUtility
{
    public interface IItemsWrapper
    {
        IEnumerable Items { get; set; }
    }

    public class ItemsWrapper : IItemsWrapper
    {
        public IEnumerable Items { get; set; }
    }

    public class DetailItemsWrapper : ItemsWrapper { }
}
