/*
 * Defines the record shown in the list and an adapter that binds a list of these records to rows
 * built from the tMyListView layout. Each row shows the tax id, company name, limit date and
 * system; the adapter reuses recycled row views and uses the row position as the item id.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Android.Preferences;

namespace PelsaTra

{
    public class itens
    {
        public long Id { get; set; }
        public string Uid { get; set; }
        public string CompanyTaxId { get; set; }
        public string CompanyName { get; set; }
        public string MbCode { get; set; }
        public DateTime limite { get; set; }
        public string chave { get; set; }
        public string sistema { get; set; }
    }

    /// <summary>
    /// Keeps a reference to the list it is given, not a copy, so later changes to that list show up
    /// after the view refreshes.
    /// </summary>
    public class itensAdapter : BaseAdapter<itens>
    {
        readonly IList<itens> _items;
        readonly Context _context;

        public itensAdapter(Context context, IList<itens> items)
        {
            _items = items;
            _context = context;
        }

        #region implemented abstract members of BaseAdapter
        /// <summary>
        /// The id is just the position, so it is not stable when items are added or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            itens item = _items[position];
            View view = convertView;

            try
            {
                // A recycled row is reused as is; a new one is inflated only when none is passed
                // in.
                if (view == null)
                {
                    LayoutInflater inflater = LayoutInflater.FromContext(_context);
                    view = inflater.Inflate(Resource.Layout.tMyListView, parent, false);
                }
                
                view.FindViewById<TextView>(Resource.Id.txtcnpj).Text = item.CompanyTaxId;
                view.FindViewById<TextView>(Resource.Id.txtrazao).Text = item.CompanyName;
                // Day and month are zero-padded: day 5 of month 3 shows as "05/03/" followed by
                // the four-digit year.
                view.FindViewById<TextView>(Resource.Id.txtlimite).Text = item.limite.ToString("dd/MM/yyyy");
                view.FindViewById<TextView>(Resource.Id.txtsistema).Text = item.sistema;
                GC.Collect();
                return view;
            }
            catch (Exception e)
            {
                // On failure a toast shows the error and null is returned in place of a row.
                Android.Widget.Toast.MakeText(_context, e.Message, ToastLength.Long).Show();
                return null;
            }
        }

        public override int Count
        {
            get
            {
                try
                {
                    // If the list is null the access throws, and the catch below reports zero
                    // items.
                    return _items.Count;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return 0;
                }
            }
        }

        public override itens this[int position]
        {
            get { return _items[position]; }
        }
        #endregion
    }
}
