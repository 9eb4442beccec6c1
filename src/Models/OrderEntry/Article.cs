/*
 * Article is a database row for an orderable article, built on GenericEntity. SQLite attributes
 * set column widths and indexes; the composite index "GroupingSearch" puts GroupNr first and artNr
 * second. The constructor sets both timestamps to local time and sets the group fields to empty
 * strings. CreateFrom turns a search result into an article that carries only its number and name.
 */
using Logistik.Activities;
using OO4Service;
using SQLite;
using System;

namespace Logistik.Models.OrderEntry
{
    public class Article : GenericEntity
    {
        /// <summary>
        /// As the second column of "GroupingSearch", artNr helps lookups that also filter on
        /// GroupNr. It does not help lookups by article number alone.
        /// </summary>
        [MaxLength(30)]
        [Indexed(Name = "GroupingSearch", Order = 2)]
        public string artNr { get; set; }

        [MaxLength(60)]
        public string Description { get; set; }

        /// <summary>
        /// Einheit
        /// </summary>
        [MaxLength(10)]
        public string Unit { get; set; }
        /// <summary>
        /// Favorit
        /// </summary>
        public bool Favorite { get; set; }
        /// <summary>
        /// Template is nullable and indexed on its own, so rows can be found by template without a
        /// full scan.
        /// </summary>
        [Indexed]
        public int? Template { get; set; }
        /// <summary>
        /// Preis
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// Quantity is a decimal that defaults to 0, while Price stays null until it is set.
        /// </summary>
        public decimal Quantity { get; set; }
        [MaxLength(30)]
        public string CustomerNr { get; set; }
        public int SortId { get; set; }
        /// <summary>
        /// Nummer der Warengruppe
        /// </summary>
        [MaxLength(30)]
        [Indexed(Name = "GroupingSearch", Order = 1)]
        public string GroupNr { get; set; }
        /// <summary>
        /// Name der Warengruppe
        /// </summary>
        [MaxLength(50)]
        public string GroupName { get; set; }
        /// <summary>
        /// Timestamp
        /// </summary>
        [NotNull]
        public DateTime CreatedTimestamp { get; set; }
        /// <summary>
        /// Timestamp
        /// </summary>
        [NotNull]
        public DateTime ModifiedTimestamp { get; set; }
        /// <summary>
        /// sqlite-net names the column after the property by default, so renaming Weigth would
        /// point at a different column.
        /// </summary>
        public decimal Weigth { get; set; }


        /// <summary>
        /// Both timestamps read DateTime.Now separately, so they can differ by a few ticks. The
        /// group fields start as "" rather than null, so the grouping index and string comparisons
        /// see an empty group.
        /// </summary>
        public Article()
        {
            CreatedTimestamp = DateTime.Now;
            ModifiedTimestamp = DateTime.Now;
            GroupNr = string.Empty;
            GroupName = string.Empty;
        }

        /// <summary>
        /// Only the number and the name are copied. Unit, Price, Template and Quantity keep the
        /// constructor defaults (null, null, null, 0), and the timestamps are the current time. A
        /// null item throws a NullReferenceException.
        /// </summary>
        internal static Article CreateFrom(SearchArticleResponseItem item)
        {
            var ret = new Article();
            ret.artNr = item.Nr;
            ret.Description = item.Name;

            return ret;
        }
    }
}
