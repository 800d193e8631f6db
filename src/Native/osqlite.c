/*
 * osqlite: the native library behind the DllImport("osqlite.dll") declarations of
 * OSQLiteDBWrap, OSQLiteStmtWrap, OSQLiteFunc and OSQLiteCollation, over SQLite's C API.
 * Strings come in as UTF-16 (CharSet.Unicode); strings handed back as pointers are SQLite's
 * UTF-8 text. Booleans are 4-byte ints.
 */
#include <sqlite3.h>
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>

/* The database handle behind OSQLiteDBWrap. */
typedef struct osqlite3
{
	sqlite3* db;
} osqlite3;

/* The statement behind OSQLiteStmtWrap; it keeps the sqlite3 handle it was made on, which
   sqlite3_close_v2 leaves alive until the statement is finalized. */
typedef struct osqlite3_stmt
{
	sqlite3* db;
	sqlite3_stmt* stmt;
} osqlite3_stmt;

/* System.Decimal as it arrives by value: a 96-bit integer divided by 10^scale. */
typedef struct osqlite3_decimal
{
	uint16_t reserved;
	uint8_t scale;
	uint8_t sign;
	uint32_t hi32;
	uint64_t lo64;
} osqlite3_decimal;

/* Where SQLite has no name, the reader's members return an empty string. */
static const char* orempty(const char* str)
{
	return (str!=NULL)?str:"";
}

osqlite3* osqlite3_new(void)
{
	return (osqlite3*)calloc(1,sizeof(osqlite3));
}

void osqlite3_close(osqlite3* instance)
{
	if(instance->db!=NULL)
	{
		sqlite3_close_v2(instance->db);
		instance->db=NULL;
	}
}

void osqlite3_delete(osqlite3* instance)
{
	osqlite3_close(instance);
	free(instance);
}

/* Takes the connection string: "Data Source=<file>" opens <file>, anything else is the file name.
   A failed open keeps its handle, so getLastErrMsg still gives SQLite's message. */
int osqlite3_open(osqlite3* instance,const char16_t* filename)
{
	static const char16_t prefix[]=u"Data Source=";
	size_t i=0;
	osqlite3_close(instance);
	while(prefix[i]!=0&&filename[i]==prefix[i])
	{
		++i;
	}
	if(prefix[i]==0)
	{
		filename+=i;
	}
	return sqlite3_open16(filename,&instance->db)==SQLITE_OK;
}

const char* osqlite3_libversion(osqlite3* instance)
{
	return sqlite3_libversion();
}

int osqlite3_getLastErr(osqlite3* instance)
{
	return sqlite3_errcode(instance->db);
}

int osqlite3_getExtendedErrcode(osqlite3* instance)
{
	return sqlite3_extended_errcode(instance->db);
}

const char* osqlite3_getLastErrMsg(osqlite3* instance)
{
	return sqlite3_errmsg(instance->db);
}

void osqlite3_interrupt(osqlite3* instance)
{
	sqlite3_interrupt(instance->db);
}

int osqlite3_changes(osqlite3* instance)
{
	return sqlite3_changes(instance->db);
}

void osqlite3_last_insert_rowid(osqlite3* instance,sqlite3_int64* val)
{
	*val=sqlite3_last_insert_rowid(instance->db);
}

osqlite3_stmt* osqlite3_stmt_new(osqlite3* dbwrap)
{
	osqlite3_stmt* instance=(osqlite3_stmt*)calloc(1,sizeof(osqlite3_stmt));
	instance->db=dbwrap->db;
	return instance;
}

void osqlite3_stmt_delete(osqlite3_stmt* instance)
{
	sqlite3_finalize(instance->stmt);
	free(instance);
}

/* Runs every statement of sql to its end; false at the first that fails. */
int osqlite3_stmt_execute(osqlite3_stmt* instance,const char16_t* sql)
{
	const void* tail=sql;
	while(*(const char16_t*)tail!=0)
	{
		sqlite3_stmt* stmt=NULL;
		int rc=sqlite3_prepare16_v2(instance->db,tail,-1,&stmt,&tail);
		if(rc!=SQLITE_OK)
		{
			return 0;
		}
		if(stmt==NULL)
		{
			continue;
		}
		while((rc=sqlite3_step(stmt))==SQLITE_ROW)
		{
		}
		sqlite3_finalize(stmt);
		if(rc!=SQLITE_DONE)
		{
			return 0;
		}
	}
	return 1;
}

int osqlite3_stmt_prepare(osqlite3_stmt* instance,const char16_t* sql)
{
	sqlite3_finalize(instance->stmt);
	instance->stmt=NULL;
	return sqlite3_prepare16_v2(instance->db,sql,-1,&instance->stmt,NULL)==SQLITE_OK;
}

int osqlite3_stmt_step(osqlite3_stmt* instance)
{
	return sqlite3_step(instance->stmt);
}

int osqlite3_stmt_data_count(osqlite3_stmt* instance)
{
	return sqlite3_data_count(instance->stmt);
}

int osqlite3_stmt_column_count(osqlite3_stmt* instance)
{
	return sqlite3_column_count(instance->stmt);
}

int osqlite3_stmt_getType(osqlite3_stmt* instance,int icol)
{
	return sqlite3_column_type(instance->stmt,icol);
}

int osqlite3_stmt_getInt(osqlite3_stmt* instance,int icol)
{
	return sqlite3_column_int(instance->stmt,icol);
}

sqlite3_int64 osqlite3_stmt_getInt64(osqlite3_stmt* instance,int icol)
{
	return sqlite3_column_int64(instance->stmt,icol);
}

double osqlite3_stmt_getDouble(osqlite3_stmt* instance,int icol)
{
	return sqlite3_column_double(instance->stmt,icol);
}

const unsigned char* osqlite3_stmt_getText(osqlite3_stmt* instance,int icol)
{
	return sqlite3_column_text(instance->stmt,icol);
}

/* An empty blob still gets a pointer, because Marshal.Copy refuses a null source. */
const void* osqlite3_stmt_getBlob(osqlite3_stmt* instance,int icol,int* valsize)
{
	static const char empty[1];
	const void* blob=sqlite3_column_blob(instance->stmt,icol);
	*valsize=sqlite3_column_bytes(instance->stmt,icol);
	return (blob!=NULL)?blob:empty;
}

const char* osqlite3_stmt_getColumnName(osqlite3_stmt* instance,int icol)
{
	return orempty(sqlite3_column_name(instance->stmt,icol));
}

const char* osqlite3_stmt_getColumnTableName(osqlite3_stmt* instance,int icol)
{
	return orempty(sqlite3_column_table_name(instance->stmt,icol));
}

const char* osqlite3_stmt_getColumnOriginalName(osqlite3_stmt* instance,int icol)
{
	return orempty(sqlite3_column_origin_name(instance->stmt,icol));
}

const char* osqlite3_stmt_getColumnDecltype(osqlite3_stmt* instance,int icol)
{
	return orempty(sqlite3_column_decltype(instance->stmt,icol));
}

int osqlite3_stmt_getSize(osqlite3_stmt* instance,int icol)
{
	return sqlite3_column_bytes(instance->stmt,icol);
}

int osqlite3_stmt_reset(osqlite3_stmt* instance)
{
	return sqlite3_reset(instance->stmt)==SQLITE_OK;
}

int osqlite3_stmt_bindBool(osqlite3_stmt* instance,int icol,int val)
{
	return sqlite3_bind_int(instance->stmt,icol,val!=0)==SQLITE_OK;
}

int osqlite3_stmt_bindInt(osqlite3_stmt* instance,int icol,int val)
{
	return sqlite3_bind_int(instance->stmt,icol,val)==SQLITE_OK;
}

int osqlite3_stmt_bindInt64(osqlite3_stmt* instance,int icol,sqlite3_int64 val)
{
	return sqlite3_bind_int64(instance->stmt,icol,val)==SQLITE_OK;
}

int osqlite3_stmt_bindDouble(osqlite3_stmt* instance,int icol,double val)
{
	return sqlite3_bind_double(instance->stmt,icol,val)==SQLITE_OK;
}

/* A decimal is stored as a double; the reader's GetDecimal reads it back through double. */
int osqlite3_stmt_bindDecimal(osqlite3_stmt* instance,int icol,osqlite3_decimal val)
{
	double d=((double)val.hi32*18446744073709551616.0+(double)val.lo64)/pow(10.0,val.scale);
	return sqlite3_bind_double(instance->stmt,icol,(val.sign&0x80)?-d:d)==SQLITE_OK;
}

/* The caller frees text and blobs as soon as the call returns, so SQLite copies them. */
int osqlite3_stmt_bindText(osqlite3_stmt* instance,int icol,const char16_t* val)
{
	return sqlite3_bind_text16(instance->stmt,icol,val,-1,SQLITE_TRANSIENT)==SQLITE_OK;
}

int osqlite3_stmt_bindNull(osqlite3_stmt* instance,int icol)
{
	return sqlite3_bind_null(instance->stmt,icol)==SQLITE_OK;
}

int osqlite3_stmt_bindBlob(osqlite3_stmt* instance,int icol,const void* val,int valsize)
{
	return sqlite3_bind_blob(instance->stmt,icol,val,valsize,SQLITE_TRANSIENT)==SQLITE_OK;
}

int osqlite3_createfunction(osqlite3* instance,const char16_t* funcname,int iarg,int eTextRep,
	void (*xFunc)(sqlite3_context*,int,sqlite3_value**),
	void (*xStep)(sqlite3_context*,int,sqlite3_value**),
	void (*xFinal)(sqlite3_context*))
{
	return sqlite3_create_function16(instance->db,funcname,iarg,eTextRep,NULL,xFunc,xStep,xFinal);
}

int __sqlite3_value_type(sqlite3_value* inparam)
{
	return sqlite3_value_type(inparam);
}

sqlite3_int64 __sqlite3_value_int64(sqlite3_value* inparam)
{
	return sqlite3_value_int64(inparam);
}

double __sqlite3_value_double(sqlite3_value* inparam)
{
	return sqlite3_value_double(inparam);
}

int __sqlite3_value_bytes(sqlite3_value* inparam)
{
	return sqlite3_value_bytes(inparam);
}

const void* __sqlite3_value_blob(sqlite3_value* inparam)
{
	return sqlite3_value_blob(inparam);
}

/* Returned as a marshalled string, which the runtime frees with free(): a malloc'd copy. */
char16_t* __sqlite3_value_text16(sqlite3_value* inparam)
{
	const void* text=sqlite3_value_text16(inparam);
	int bytes=sqlite3_value_bytes16(inparam);
	char16_t* copy=(char16_t*)malloc(bytes+sizeof(char16_t));
	memcpy(copy,text,bytes);
	copy[bytes/sizeof(char16_t)]=0;
	return copy;
}

void __sqlite3_result_int(sqlite3_context* inparam,int val)
{
	sqlite3_result_int(inparam,val);
}

void __sqlite3_result_int64(sqlite3_context* inparam,sqlite3_int64 val)
{
	sqlite3_result_int64(inparam,val);
}

void __sqlite3_result_double(sqlite3_context* inparam,double val)
{
	sqlite3_result_double(inparam,val);
}

void __sqlite3_result_text16(sqlite3_context* inparam,const char16_t* val,int ilen)
{
	sqlite3_result_text16(inparam,val,ilen,SQLITE_TRANSIENT);
}

void __sqlite3_result_blob(sqlite3_context* inparam,const void* val,int ilen)
{
	sqlite3_result_blob(inparam,val,ilen,SQLITE_TRANSIENT);
}

void __sqlite3_result_error16(sqlite3_context* inparam,const char16_t* val,int ilen)
{
	sqlite3_result_error16(inparam,val,ilen);
}

void __sqlite3_result_error_toobig(sqlite3_context* inparam)
{
	sqlite3_result_error_toobig(inparam);
}

void __sqlite3_result_error_nomem(sqlite3_context* inparam)
{
	sqlite3_result_error_nomem(inparam);
}

void __sqlite3_result_error_code(sqlite3_context* inparam,int icode)
{
	sqlite3_result_error_code(inparam,icode);
}

int osqlite3_createcollation(osqlite3* instance,const char16_t* funcname,int eTextRep,
	int (*xCompare)(void*,int,const void*,int,const void*))
{
	return sqlite3_create_collation16(instance->db,funcname,eTextRep,NULL,xCompare);
}
