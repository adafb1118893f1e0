using System.Data.Common;
using Dapper;

namespace ElraVan.Core.Data;

/// <summary>
/// Holds no state, so Migrate depends only on the connection and the version passed in.
/// </summary>
internal static class Schema
{
    /// <summary>
    /// Money, quantities and stock are INTEGER columns and costs are REAL, matching the long and
    /// double properties on the data classes. Usernames and category names are unique without
    /// regard to case. A partial index makes SKUs unique while ignoring null and empty values, and
    /// each barcode is unique across all products. Products declare cascades to barcodes and
    /// batches, and deleting a category sets products.category_id to null. Sale, return and
    /// purchase lines cascade from their headers, while stock_moves and shifts refer to products
    /// and users by plain ids. Timestamps are TEXT.
    /// </summary>
    private const string V1 = """
        CREATE TABLE settings(key TEXT PRIMARY KEY, value TEXT);
        CREATE TABLE counters(name TEXT PRIMARY KEY, value INTEGER NOT NULL);
        CREATE TABLE users(id INTEGER PRIMARY KEY, username TEXT NOT NULL UNIQUE COLLATE NOCASE, full_name TEXT NOT NULL, password_hash TEXT NOT NULL,
          role TEXT NOT NULL, permissions TEXT NOT NULL DEFAULT '', active INTEGER NOT NULL DEFAULT 1, created_at TEXT NOT NULL, last_login TEXT);
        CREATE TABLE categories(id INTEGER PRIMARY KEY, name TEXT NOT NULL UNIQUE COLLATE NOCASE);
        CREATE TABLE products(id INTEGER PRIMARY KEY, name TEXT NOT NULL, sku TEXT, category_id INTEGER REFERENCES categories(id) ON DELETE SET NULL,
          unit_name TEXT NOT NULL DEFAULT '', is_weighted INTEGER NOT NULL DEFAULT 0, price INTEGER NOT NULL DEFAULT 0, cost REAL NOT NULL DEFAULT 0,
          stock INTEGER NOT NULL DEFAULT 0, min_stock INTEGER NOT NULL DEFAULT 0, track_expiry INTEGER NOT NULL DEFAULT 0, scale_code TEXT,
          active INTEGER NOT NULL DEFAULT 1, notes TEXT, created_at TEXT NOT NULL, updated_at TEXT NOT NULL);
        CREATE UNIQUE INDEX ux_products_sku ON products(sku) WHERE sku IS NOT NULL AND sku<>'';
        CREATE INDEX ix_products_name ON products(name);
        CREATE TABLE product_barcodes(id INTEGER PRIMARY KEY, product_id INTEGER NOT NULL REFERENCES products(id) ON DELETE CASCADE,
          barcode TEXT NOT NULL UNIQUE, unit_label TEXT NOT NULL DEFAULT '', factor INTEGER NOT NULL DEFAULT 1000, price INTEGER);
        CREATE TABLE batches(id INTEGER PRIMARY KEY, product_id INTEGER NOT NULL REFERENCES products(id) ON DELETE CASCADE, batch_no TEXT,
          expiry_date TEXT NOT NULL, qty INTEGER NOT NULL, created_at TEXT NOT NULL);
        CREATE INDEX ix_batches_exp ON batches(expiry_date);
        CREATE TABLE stock_moves(id INTEGER PRIMARY KEY, product_id INTEGER NOT NULL, type TEXT NOT NULL, qty INTEGER NOT NULL, unit_cost REAL NOT NULL DEFAULT 0,
          stock_after INTEGER NOT NULL, ref_type TEXT, ref_id INTEGER, reason TEXT, user_id INTEGER, created_at TEXT NOT NULL);
        CREATE INDEX ix_moves_prod ON stock_moves(product_id, created_at);
        CREATE TABLE customers(id INTEGER PRIMARY KEY, name TEXT NOT NULL, phone TEXT, address TEXT, credit_limit INTEGER NOT NULL DEFAULT 0,
          balance INTEGER NOT NULL DEFAULT 0, notes TEXT, active INTEGER NOT NULL DEFAULT 1, created_at TEXT NOT NULL);
        CREATE TABLE suppliers(id INTEGER PRIMARY KEY, name TEXT NOT NULL, phone TEXT, address TEXT, balance INTEGER NOT NULL DEFAULT 0,
          notes TEXT, active INTEGER NOT NULL DEFAULT 1, created_at TEXT NOT NULL);
        CREATE TABLE shifts(id INTEGER PRIMARY KEY, user_id INTEGER NOT NULL, opened_at TEXT NOT NULL, closed_at TEXT, opening_cash INTEGER NOT NULL DEFAULT 0,
          expected_cash INTEGER, counted_cash INTEGER, difference INTEGER, note TEXT, status TEXT NOT NULL DEFAULT 'OPEN', closed_by INTEGER);
        CREATE TABLE cash_moves(id INTEGER PRIMARY KEY, shift_id INTEGER NOT NULL REFERENCES shifts(id), type TEXT NOT NULL, amount INTEGER NOT NULL,
          ref_type TEXT, ref_id INTEGER, note TEXT, user_id INTEGER, created_at TEXT NOT NULL);
        CREATE INDEX ix_cash_shift ON cash_moves(shift_id);
        CREATE TABLE sales(id INTEGER PRIMARY KEY, invoice_no TEXT NOT NULL UNIQUE, shift_id INTEGER, user_id INTEGER NOT NULL, customer_id INTEGER REFERENCES customers(id),
          subtotal INTEGER NOT NULL, discount INTEGER NOT NULL DEFAULT 0, total INTEGER NOT NULL, cost_total REAL NOT NULL DEFAULT 0,
          cash_amount INTEGER NOT NULL DEFAULT 0, card_amount INTEGER NOT NULL DEFAULT 0, credit_amount INTEGER NOT NULL DEFAULT 0,
          tendered INTEGER NOT NULL DEFAULT 0, change_amount INTEGER NOT NULL DEFAULT 0, payment_method TEXT NOT NULL,
          returned_total INTEGER NOT NULL DEFAULT 0, note TEXT, print_count INTEGER NOT NULL DEFAULT 0, created_at TEXT NOT NULL);
        CREATE INDEX ix_sales_date ON sales(created_at);
        CREATE TABLE sale_items(id INTEGER PRIMARY KEY, sale_id INTEGER NOT NULL REFERENCES sales(id) ON DELETE CASCADE, product_id INTEGER NOT NULL,
          name TEXT NOT NULL, barcode TEXT, qty INTEGER NOT NULL, unit_price INTEGER NOT NULL, discount INTEGER NOT NULL DEFAULT 0, total INTEGER NOT NULL,
          unit_cost REAL NOT NULL DEFAULT 0, is_weighted INTEGER NOT NULL DEFAULT 0, returned_qty INTEGER NOT NULL DEFAULT 0);
        CREATE INDEX ix_sale_items_sale ON sale_items(sale_id);
        CREATE INDEX ix_sale_items_prod ON sale_items(product_id);
        CREATE TABLE returns(id INTEGER PRIMARY KEY, return_no TEXT NOT NULL UNIQUE, sale_id INTEGER NOT NULL REFERENCES sales(id), shift_id INTEGER,
          user_id INTEGER NOT NULL, total INTEGER NOT NULL, cost_back REAL NOT NULL DEFAULT 0, refund_method TEXT NOT NULL, note TEXT, created_at TEXT NOT NULL);
        CREATE TABLE return_items(id INTEGER PRIMARY KEY, return_id INTEGER NOT NULL REFERENCES returns(id) ON DELETE CASCADE, sale_item_id INTEGER NOT NULL,
          product_id INTEGER NOT NULL, qty INTEGER NOT NULL, amount INTEGER NOT NULL, condition TEXT NOT NULL);
        CREATE TABLE held_carts(id INTEGER PRIMARY KEY, label TEXT, user_id INTEGER, customer_id INTEGER, data TEXT NOT NULL, created_at TEXT NOT NULL);
        CREATE TABLE purchases(id INTEGER PRIMARY KEY, purchase_no TEXT NOT NULL UNIQUE, type TEXT NOT NULL DEFAULT 'PURCHASE', supplier_id INTEGER REFERENCES suppliers(id),
          supplier_invoice TEXT, user_id INTEGER NOT NULL, subtotal INTEGER NOT NULL, discount INTEGER NOT NULL DEFAULT 0, total INTEGER NOT NULL,
          paid INTEGER NOT NULL DEFAULT 0, note TEXT, created_at TEXT NOT NULL);
        CREATE TABLE purchase_items(id INTEGER PRIMARY KEY, purchase_id INTEGER NOT NULL REFERENCES purchases(id) ON DELETE CASCADE, product_id INTEGER NOT NULL,
          name TEXT NOT NULL, qty INTEGER NOT NULL, unit_cost REAL NOT NULL, total INTEGER NOT NULL, batch_no TEXT, expiry_date TEXT);
        CREATE TABLE customer_payments(id INTEGER PRIMARY KEY, customer_id INTEGER NOT NULL REFERENCES customers(id), amount INTEGER NOT NULL, method TEXT NOT NULL DEFAULT 'CASH',
          shift_id INTEGER, user_id INTEGER, note TEXT, created_at TEXT NOT NULL);
        CREATE TABLE supplier_payments(id INTEGER PRIMARY KEY, supplier_id INTEGER NOT NULL REFERENCES suppliers(id), amount INTEGER NOT NULL, from_drawer INTEGER NOT NULL DEFAULT 0,
          shift_id INTEGER, user_id INTEGER, note TEXT, created_at TEXT NOT NULL);
        CREATE TABLE expenses(id INTEGER PRIMARY KEY, category TEXT NOT NULL, amount INTEGER NOT NULL, from_drawer INTEGER NOT NULL DEFAULT 0, shift_id INTEGER,
          user_id INTEGER, note TEXT, created_at TEXT NOT NULL);
        CREATE TABLE audit_log(id INTEGER PRIMARY KEY, user_id INTEGER, username TEXT, action TEXT NOT NULL, details TEXT, created_at TEXT NOT NULL);
        CREATE INDEX ix_audit_date ON audit_log(created_at);
        """;

    /// <summary>
    /// Expects from to be the database's current user_version, and a value of 2 or more does
    /// nothing. The connection must already be open, because BeginTransaction is called on it
    /// directly.
    /// </summary>
    public static void Migrate(DbConnection c, int from)
    {
        // The V1 script uses plain CREATE statements, so this step only works on an empty
        // database. If any statement fails, the transaction is disposed without Commit and nothing
        // from V1 remains.
        if (from < 1)
        {
            using var tx = c.BeginTransaction();
            // Setting user_version in the same transaction makes the tables and the version number
            // commit or roll back together.
            c.Execute(V1, transaction: tx); c.Execute("PRAGMA user_version=1", transaction: tx);
            tx.Commit();
        }
        // Runs straight after step 1 when starting from 0. It commits separately, so a failure
        // here leaves the database at version 1, and a later call with from 1 retries only this
        // step.
        if (from < 2)
        {
            using var tx = c.BeginTransaction();
            // IF NOT EXISTS and the column check below let this step run again on a database that
            // already has part of it.
            c.Execute("CREATE TABLE IF NOT EXISTS product_images(product_id INTEGER PRIMARY KEY REFERENCES products(id) ON DELETE CASCADE, image BLOB NOT NULL, updated_at TEXT)", transaction: tx);
            if (c.ExecuteScalar<long>("SELECT COUNT(*) FROM pragma_table_info('shifts') WHERE name='terminal'", transaction: tx) == 0)
                c.Execute("ALTER TABLE shifts ADD COLUMN terminal TEXT", transaction: tx);
            // Version 2 is written last inside the transaction, after both schema changes have
            // succeeded.
            c.Execute("PRAGMA user_version=2", transaction: tx);
            tx.Commit();
        }
    }
}
