/*
 * Holds data only: each class keeps private backing fields behind public get/set properties that
 * read and write the field directly, with no validation, conversion or computed members. The
 * classes nest by reference: TLogOrder groups one TLogOrderhuvud with arrays of TLogOrderrad and
 * of header and footer strings, TBest groups one TBestHuvud with an array of TBestRad, and
 * TBestHuvud points to two TLogAdress values. No class declares a constructor, so every string,
 * array and object reference starts null, every number at zero, every bool at false and every
 * DateTime at DateTime.MinValue.
 */
using System;

namespace Logistik
{
    /// <summary>
    /// Each of the 21 members is stored on its own and none is recomputed from another, so setting
    /// ilager leaves disponibelt and pa_vag_hem exactly as they were. A caller that needs them to
    /// agree must set each one.
    /// </summary>
    public class TLogArtikel
    {
        private string __artnr;
        private string __ben;
        private string __ext_ben;
        private string __enhet;
        private string __streckkod;
        private string __anm1;
        private string __anm2;
        /// <summary>
        /// A double holds fractional values such as 2.5. Binary floating point stores a value like
        /// 0.1 only approximately, so summing many of these can drift in the last digits.
        /// </summary>
        private double __inv_antal;
        private string __lagerplats;
        /// <summary>
        /// This value is kept as a string, not a number, so any arithmetic needs a parse first. The
        /// text is returned in whatever format it was stored.
        /// </summary>
        private string __seninkpris;
        private string __huvudlev;
        private double __ilager;
        private double __disponibelt;
        private double __pa_vag_hem;
        /// <summary>
        /// The setters for bestpunkt, bestmax and bestmin accept any double, including negatives or
        /// NaN. Nothing compares the three, so bestmin may be set above bestmax.
        /// </summary>
        private double __bestpunkt;
        private double __bestmax;
        private double __bestmin;
        private double __klk_frakt;
        private double __klk_ovrigt;
        private double __klk_inpris;
        /// <summary>
        /// Defaults to false until assigned, so an unset instance cannot be told apart from one
        /// explicitly set to false.
        /// </summary>
        private bool __lagervara;

        /// <summary>
        /// Every property in these classes is virtual and touches only its own private field. A
        /// subclass can override the getter or setter, and callers holding the base type then run
        /// the override.
        /// </summary>
        public virtual string artnr
        {
            get { return this.__artnr; }
            set { this.__artnr = value; }
        }

        public virtual string ben
        {
            get { return this.__ben; }
            set { this.__ben = value; }
        }

        public virtual string ext_ben
        {
            get { return this.__ext_ben; }
            set { this.__ext_ben = value; }
        }

        public virtual string enhet
        {
            get { return this.__enhet; }
            set { this.__enhet = value; }
        }

        public virtual string streckkod
        {
            get { return this.__streckkod; }
            set { this.__streckkod = value; }
        }

        public virtual string anm1
        {
            get { return this.__anm1; }
            set { this.__anm1 = value; }
        }

        public virtual string anm2
        {
            get { return this.__anm2; }
            set { this.__anm2 = value; }
        }

        public virtual double inv_antal
        {
            get { return this.__inv_antal; }
            set { this.__inv_antal = value; }
        }

        public virtual string lagerplats
        {
            get { return this.__lagerplats; }
            set { this.__lagerplats = value; }
        }

        public virtual string seninkpris
        {
            get { return this.__seninkpris; }
            set { this.__seninkpris = value; }
        }

        public virtual string huvudlev
        {
            get { return this.__huvudlev; }
            set { this.__huvudlev = value; }
        }

        public virtual double ilager
        {
            get { return this.__ilager; }
            set { this.__ilager = value; }
        }

        public virtual double disponibelt
        {
            get { return this.__disponibelt; }
            set { this.__disponibelt = value; }
        }

        public virtual double pa_vag_hem
        {
            get { return this.__pa_vag_hem; }
            set { this.__pa_vag_hem = value; }
        }

        public virtual double bestpunkt
        {
            get { return this.__bestpunkt; }
            set { this.__bestpunkt = value; }
        }

        public virtual double bestmax
        {
            get { return this.__bestmax; }
            set { this.__bestmax = value; }
        }

        public virtual double bestmin
        {
            get { return this.__bestmin; }
            set { this.__bestmin = value; }
        }

        public virtual double klk_frakt
        {
            get { return this.__klk_frakt; }
            set { this.__klk_frakt = value; }
        }

        public virtual double klk_ovrigt
        {
            get { return this.__klk_ovrigt; }
            set { this.__klk_ovrigt = value; }
        }

        public virtual double klk_inpris
        {
            get { return this.__klk_inpris; }
            set { this.__klk_inpris = value; }
        }

        public virtual bool lagervara
        {
            get { return this.__lagervara; }
            set { this.__lagervara = value; }
        }
    }

    /// <summary>
    /// None of the 23 fields is derived from another. The lev-prefixed address strings are kept
    /// apart from adress, postnr, ort and land, and neither set is copied into the other when one
    /// is left empty.
    /// </summary>
    public class TLogOrderhuvud
    {
        private string __kundnr;
        private string __namn;
        private string __levsatt;
        private string __adress;
        private string __adress2;
        private string __postnr;
        private string __ort;
        private string __land;
        private string __levnamn;
        private string __levadress;
        private string __levadress2;
        private string __levpostnr;
        private string __levort;
        private string __levland;
        private string __ertordernr;
        /// <summary>
        /// A non-nullable DateTime, so an unset value reads as DateTime.MinValue. Code that needs
        /// an absent date has to test for that value itself.
        /// </summary>
        private DateTime __levdatum;
        /// <summary>
        /// Any int is accepted; there is no range check.
        /// </summary>
        private int __rating;
        private string __fax;
        private string __epost;
        /// <summary>
        /// Starts at 0, so 0 cannot be told apart from a value that was never assigned.
        /// </summary>
        private int __ordernr;
        /// <summary>
        /// Stored as given and not computed from any rows. TLogOrderhuvud holds no reference to
        /// TLogOrderrad, so a total here can disagree with the rows of the same TLogOrder.
        /// </summary>
        private double __ordertotal;
        private string __speditor;
        private string __erref;

        public virtual string kundnr
        {
            get { return this.__kundnr; }
            set { this.__kundnr = value; }
        }

        public virtual string namn
        {
            get { return this.__namn; }
            set { this.__namn = value; }
        }

        public virtual string levsatt
        {
            get { return this.__levsatt; }
            set { this.__levsatt = value; }
        }

        public virtual string adress
        {
            get { return this.__adress; }
            set { this.__adress = value; }
        }

        public virtual string adress2
        {
            get { return this.__adress2; }
            set { this.__adress2 = value; }
        }

        public virtual string postnr
        {
            get { return this.__postnr; }
            set { this.__postnr = value; }
        }

        public virtual string ort
        {
            get { return this.__ort; }
            set { this.__ort = value; }
        }

        public virtual string land
        {
            get { return this.__land; }
            set { this.__land = value; }
        }

        public virtual string levnamn
        {
            get { return this.__levnamn; }
            set { this.__levnamn = value; }
        }

        public virtual string levadress
        {
            get { return this.__levadress; }
            set { this.__levadress = value; }
        }

        public virtual string levadress2
        {
            get { return this.__levadress2; }
            set { this.__levadress2 = value; }
        }

        public virtual string levpostnr
        {
            get { return this.__levpostnr; }
            set { this.__levpostnr = value; }
        }

        public virtual string levort
        {
            get { return this.__levort; }
            set { this.__levort = value; }
        }

        public virtual string levland
        {
            get { return this.__levland; }
            set { this.__levland = value; }
        }

        public virtual string ertordernr
        {
            get { return this.__ertordernr; }
            set { this.__ertordernr = value; }
        }

        public virtual DateTime levdatum
        {
            get { return this.__levdatum; }
            set { this.__levdatum = value; }
        }

        public virtual int rating
        {
            get { return this.__rating; }
            set { this.__rating = value; }
        }

        public virtual string fax
        {
            get { return this.__fax; }
            set { this.__fax = value; }
        }

        public virtual string epost
        {
            get { return this.__epost; }
            set { this.__epost = value; }
        }

        public virtual int ordernr
        {
            get { return this.__ordernr; }
            set { this.__ordernr = value; }
        }

        public virtual double ordertotal
        {
            get { return this.__ordertotal; }
            set { this.__ordertotal = value; }
        }

        public virtual string speditor
        {
            get { return this.__speditor; }
            set { this.__speditor = value; }
        }

        public virtual string erref
        {
            get { return this.__erref; }
            set { this.__erref = value; }
        }
    }

    /// <summary>
    /// This class mixes numeric types: antal, pris and rabatt are double, while qtydelivered,
    /// qtyordered, vikt and volym are decimal. C# has no implicit conversion between double and
    /// decimal, so combining them needs an explicit cast, for example (decimal)antal -
    /// qtydelivered.
    /// </summary>
    public class TLogOrderrad
    {
        private string __anm1;
        private string __anm2;
        private double __antal;
        private string __artnr;
        /// <summary>
        /// befintligtradnr and kopplad_rad are plain ints defaulting to 0. Nothing here checks that
        /// either number matches another row of the same TLogOrder.
        /// </summary>
        private int __befintligtradnr;
        private bool __egetpris;
        private string __enhet;
        private int __kopplad_rad;
        private string __lagerplats;
        /// <summary>
        /// Unset, this reads as DateTime.MinValue.
        /// </summary>
        private DateTime __levdag;
        /// <summary>
        /// Holds the default value of TArtikelRadTyp until assigned.
        /// </summary>
        private TArtikelRadTyp __paketartikel;
        /// <summary>
        /// pris and rabatt are stored independently. No line amount is computed from them and antal
        /// anywhere in this class.
        /// </summary>
        private double __pris;
        /// <summary>
        /// There is no check against qtyordered, so qtydelivered may be set to a larger value, such
        /// as 5 delivered against 3 ordered.
        /// </summary>
        private decimal __qtydelivered;
        private decimal __qtyordered;
        private double __rabatt;
        private string __streckkod;
        /// <summary>
        /// text, textlines and textrad are independent. Setting textrad to true does not clear
        /// artnr, antal or pris.
        /// </summary>
        private string __text;
        private string __textlines;
        private bool __textrad;
        /// <summary>
        /// vikt and volym are decimals, so values such as 0.1 are stored exactly, unlike the double
        /// fields above.
        /// </summary>
        private decimal __vikt;
        private decimal __volym;

        public virtual string anm1
        {
            get { return this.__anm1; }
            set { this.__anm1 = value; }
        }

        public virtual string anm2
        {
            get { return this.__anm2; }
            set { this.__anm2 = value; }
        }

        public virtual double antal
        {
            get { return this.__antal; }
            set { this.__antal = value; }
        }

        public virtual string artnr
        {
            get { return this.__artnr; }
            set { this.__artnr = value; }
        }

        public virtual int befintligtradnr
        {
            get { return this.__befintligtradnr; }
            set { this.__befintligtradnr = value; }
        }

        public virtual bool egetpris
        {
            get { return this.__egetpris; }
            set { this.__egetpris = value; }
        }

        public virtual string enhet
        {
            get { return this.__enhet; }
            set { this.__enhet = value; }
        }

        public virtual int kopplad_rad
        {
            get { return this.__kopplad_rad; }
            set { this.__kopplad_rad = value; }
        }

        public virtual string lagerplats
        {
            get { return this.__lagerplats; }
            set { this.__lagerplats = value; }
        }

        public virtual DateTime levdag
        {
            get { return this.__levdag; }
            set { this.__levdag = value; }
        }

        public virtual TArtikelRadTyp paketartikel
        {
            get { return this.__paketartikel; }
            set { this.__paketartikel = value; }
        }

        public virtual double pris
        {
            get { return this.__pris; }
            set { this.__pris = value; }
        }

        public virtual decimal qtydelivered
        {
            get { return this.__qtydelivered; }
            set { this.__qtydelivered = value; }
        }

        public virtual decimal qtyordered
        {
            get { return this.__qtyordered; }
            set { this.__qtyordered = value; }
        }

        public virtual double rabatt
        {
            get { return this.__rabatt; }
            set { this.__rabatt = value; }
        }

        public virtual string streckkod
        {
            get { return this.__streckkod; }
            set { this.__streckkod = value; }
        }

        public virtual string text
        {
            get { return this.__text; }
            set { this.__text = value; }
        }

        public virtual string textlines
        {
            get { return this.__textlines; }
            set { this.__textlines = value; }
        }

        public virtual bool textrad
        {
            get { return this.__textrad; }
            set { this.__textrad = value; }
        }

        public virtual decimal vikt
        {
            get { return this.__vikt; }
            set { this.__vikt = value; }
        }

        public virtual decimal volym
        {
            get { return this.__volym; }
            set { this.__volym = value; }
        }
    }

    /// <summary>
    /// All four members are references that stay null until set, so code reading an order must
    /// check each one before use.
    /// </summary>
    public class TLogOrder
    {
        private TLogOrderhuvud __Orderhuvud;
        /// <summary>
        /// The getter hands back the stored array itself. Writing an element through Orderrader
        /// changes this order's rows, and because arrays have a fixed length, adding a row means
        /// assigning a new, longer array.
        /// </summary>
        private TLogOrderrad[] __Orderrader;
        /// <summary>
        /// Header and Footer are each either null or a string array of any length, and elements
        /// inside them may also be null.
        /// </summary>
        private string[] __Header;
        private string[] __Footer;

        public virtual TLogOrderhuvud Orderhuvud
        {
            get { return this.__Orderhuvud; }
            set { this.__Orderhuvud = value; }
        }

        public virtual TLogOrderrad[] Orderrader
        {
            get { return this.__Orderrader; }
            set { this.__Orderrader = value; }
        }

        public virtual string[] Header
        {
            get { return this.__Header; }
            set { this.__Header = value; }
        }

        public virtual string[] Footer
        {
            get { return this.__Footer; }
            set { this.__Footer = value; }
        }
    }

    public class TVersionInfo
    {
        private int __major;
        private int __minor;
        private int __build;
        private int __revision;

        public virtual int major
        {
            get { return this.__major; }
            set { this.__major = value; }
        }

        public virtual int minor
        {
            get { return this.__minor; }
            set { this.__minor = value; }
        }

        public virtual int build
        {
            get { return this.__build; }
            set { this.__build = value; }
        }

        public virtual int revision
        {
            get { return this.__revision; }
            set { this.__revision = value; }
        }
    }

    /// <summary>
    /// Several members share a name, apart from letter case, with fields of TLogOrderhuvud, such as
    /// Kundnr, Ordernr, Ordertotal, LevDatum, LevSatt and Speditor. Nothing in these classes copies
    /// values between the two, so each member has to be assigned separately.
    /// </summary>
    public class TLogOrderinfo
    {
        private string __Kundnamn;
        private string __Kundnr;
        /// <summary>
        /// Unset, this reads as DateTime.MinValue.
        /// </summary>
        private DateTime __LevDatum;
        private string __LevSatt;
        private int __Ordernr;
        /// <summary>
        /// A double, so a value such as 0.1 is held only approximately.
        /// </summary>
        private double __Ordertotal;
        private string __Speditor;
        /// <summary>
        /// Free text with no format imposed by this class.
        /// </summary>
        private string __Info1;

        public virtual string Kundnamn
        {
            get { return this.__Kundnamn; }
            set { this.__Kundnamn = value; }
        }

        public virtual string Kundnr
        {
            get { return this.__Kundnr; }
            set { this.__Kundnr = value; }
        }

        public virtual DateTime LevDatum
        {
            get { return this.__LevDatum; }
            set { this.__LevDatum = value; }
        }

        public virtual string LevSatt
        {
            get { return this.__LevSatt; }
            set { this.__LevSatt = value; }
        }

        public virtual int Ordernr
        {
            get { return this.__Ordernr; }
            set { this.__Ordernr = value; }
        }

        public virtual double Ordertotal
        {
            get { return this.__Ordertotal; }
            set { this.__Ordertotal = value; }
        }

        public virtual string Speditor
        {
            get { return this.__Speditor; }
            set { this.__Speditor = value; }
        }

        public virtual string Info1
        {
            get { return this.__Info1; }
            set { this.__Info1 = value; }
        }
    }

    /// <summary>
    /// Username and Password are stored and returned exactly as assigned; the class does no
    /// transformation of either.
    /// </summary>
    public class TROAuth
    {
        private string __Username;
        private string __Password;

        public virtual string Username
        {
            get { return this.__Username; }
            set { this.__Username = value; }
        }

        public virtual string Password
        {
            get { return this.__Password; }
            set { this.__Password = value; }
        }
    }

    /// <summary>
    /// One key carries an array of values, so a single key can map to several strings. values is
    /// null until set and may contain duplicates. With no lookup here, a collection of TProperty
    /// can also hold the same key twice.
    /// </summary>
    public class TProperty
    {
        private string __key;
        private string[] __values;

        public virtual string key
        {
            get { return this.__key; }
            set { this.__key = value; }
        }

        public virtual string[] values
        {
            get { return this.__values; }
            set { this.__values = value; }
        }
    }

    /// <summary>
    /// Works like TLogOrder: one TBestHuvud paired with a TBestRad array. Both are null until set,
    /// and the array is returned by reference, so element writes go straight into this instance.
    /// </summary>
    public class TBest
    {
        private TBestHuvud __BestHuvud;
        private TBestRad[] __BestRader;

        public virtual TBestHuvud BestHuvud
        {
            get { return this.__BestHuvud; }
            set { this.__BestHuvud = value; }
        }

        public virtual TBestRad[] BestRader
        {
            get { return this.__BestRader; }
            set { this.__BestRader = value; }
        }
    }

    /// <summary>
    /// bestallt and vantas are separate doubles, and neither is derived from the other.
    /// </summary>
    public class TBestRad
    {
        private bool __textrad;
        private string __artnr;
        private string __streckkod;
        private string __levartnr;
        private double __bestallt;
        private double __vantas;
        private string __enhet;
        private string __text;
        private string __annanbenamning;
        private string __kortnamn;
        /// <summary>
        /// Unset, this reads as DateTime.MinValue.
        /// </summary>
        private DateTime __leveransdatum;
        /// <summary>
        /// Defaults to 0. Nothing keeps radnr unique across the rows of one TBest.
        /// </summary>
        private int __radnr;
        private string __leverantor;

        public virtual bool textrad
        {
            get { return this.__textrad; }
            set { this.__textrad = value; }
        }

        public virtual string artnr
        {
            get { return this.__artnr; }
            set { this.__artnr = value; }
        }

        public virtual string streckkod
        {
            get { return this.__streckkod; }
            set { this.__streckkod = value; }
        }

        public virtual string levartnr
        {
            get { return this.__levartnr; }
            set { this.__levartnr = value; }
        }

        public virtual double bestallt
        {
            get { return this.__bestallt; }
            set { this.__bestallt = value; }
        }

        public virtual double vantas
        {
            get { return this.__vantas; }
            set { this.__vantas = value; }
        }

        public virtual string enhet
        {
            get { return this.__enhet; }
            set { this.__enhet = value; }
        }

        public virtual string text
        {
            get { return this.__text; }
            set { this.__text = value; }
        }

        public virtual string annanbenamning
        {
            get { return this.__annanbenamning; }
            set { this.__annanbenamning = value; }
        }

        public virtual string kortnamn
        {
            get { return this.__kortnamn; }
            set { this.__kortnamn = value; }
        }

        public virtual DateTime leveransdatum
        {
            get { return this.__leveransdatum; }
            set { this.__leveransdatum = value; }
        }

        public virtual int radnr
        {
            get { return this.__radnr; }
            set { this.__radnr = value; }
        }

        public virtual string leverantor
        {
            get { return this.__leverantor; }
            set { this.__leverantor = value; }
        }
    }

    /// <summary>
    /// bestdatum and levdatum are not checked against each other, so levdatum may come before
    /// bestdatum.
    /// </summary>
    public class TBestHuvud
    {
        private string __bestnr;
        private string __levnr;
        private string __levnamn;
        private string __levorder;
        private string __erref;
        private string __varref;
        private string __kontraktsnr;
        private DateTime __bestdatum;
        private DateTime __levdatum;
        /// <summary>
        /// fakturaadress and leveransadress are references. If the same TLogAdress instance is
        /// assigned to both, a change made through one is seen through the other.
        /// </summary>
        private TLogAdress __fakturaadress;
        private TLogAdress __leveransadress;
        /// <summary>
        /// This flag is not updated when leveransadress is assigned. It only changes when it is set
        /// directly.
        /// </summary>
        private bool __levadress_andrad;

        public virtual string bestnr
        {
            get { return this.__bestnr; }
            set { this.__bestnr = value; }
        }

        public virtual string levnr
        {
            get { return this.__levnr; }
            set { this.__levnr = value; }
        }

        public virtual string levnamn
        {
            get { return this.__levnamn; }
            set { this.__levnamn = value; }
        }

        public virtual string levorder
        {
            get { return this.__levorder; }
            set { this.__levorder = value; }
        }

        public virtual string erref
        {
            get { return this.__erref; }
            set { this.__erref = value; }
        }

        public virtual string varref
        {
            get { return this.__varref; }
            set { this.__varref = value; }
        }

        public virtual string kontraktsnr
        {
            get { return this.__kontraktsnr; }
            set { this.__kontraktsnr = value; }
        }

        public virtual DateTime bestdatum
        {
            get { return this.__bestdatum; }
            set { this.__bestdatum = value; }
        }

        public virtual DateTime levdatum
        {
            get { return this.__levdatum; }
            set { this.__levdatum = value; }
        }

        public virtual TLogAdress fakturaadress
        {
            get { return this.__fakturaadress; }
            set { this.__fakturaadress = value; }
        }

        public virtual TLogAdress leveransadress
        {
            get { return this.__leveransadress; }
            set { this.__leveransadress = value; }
        }

        /// <summary>
        /// Reads and writes only the stored flag. Comparing the two addresses is left to the
        /// caller.
        /// </summary>
        public virtual bool levadress_andrad
        {
            get { return this.__levadress_andrad; }
            set { this.__levadress_andrad = value; }
        }
    }
}
