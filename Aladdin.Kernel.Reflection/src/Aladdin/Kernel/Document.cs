/*
 * Resolves composite, colon-separated codes of system documents (types, actions, relations,
 * properties, states and so on) to database ids through a table of prepared parameterized
 * commands, and keeps connection-level caches of reference collections and document types. The
 * collections are loaded lazily from stored procedures whose result sets are rebuilt into a
 * parent/child tree of Tuple rows. Connect and disconnect events rebuild the commands and reset
 * the caches. The collection getters and LoadType run their loading inside an Enter/Leave counter
 * that rejects re-entry. After leaving, they drain a queue of delegates that code running inside
 * that section placed with DefferRequest.
 */
using System;
using System.Data;
using System.Collections;

using Aladdin.Services;
using Aladdin.Kernel.Reflection;
using Tuple = Aladdin.Kernel.Reflection.Tuple;

namespace Aladdin.Kernel
{
	/// <summary>
	/// All state and members are static, so the caches and the re-entry counter are shared by every
	/// caller in the process.
	/// </summary>
	public class Document
	{
        /// <summary>
        /// Document types already loaded, looked up by sid in LoadType; it is replaced on connect,
        /// and disposed and set to null on disconnect.
        /// </summary>
        private static DocumentTypeCache       _loadedTypes;
        /// <summary>
        /// Each collection below stays null until its getter first loads it, and is disposed and
        /// reset to null on disconnect so the next access reloads it.
        /// </summary>
        private static ProductCollection       _products;
        private static PatternCollection       _patterns;
        private static SiteCollection          _sites;
        private static StateNameCollection     _stateNames;
         private static NumgenCollection        g_numgens ;

        /// <summary>
        /// FIFO queue of DefferedRequestDelegate items, filled by DefferRequest and emptied by
        /// ProcessDeferredRequests.
        /// </summary>
        private static Queue                   _defferedRequests;
        /// <summary>
        /// Set while the queue is being drained, so a queued delegate that calls a getter does not
        /// start a second, nested drain.
        /// </summary>
        private static bool                    _processingDefferedRequests;
        /// <summary>
        /// Depth of the guarded section; Enter and Leave only accept it moving between 0 and 1.
        /// </summary>
        private static int 						_enterCount;
        /// <summary>
        /// Maps "commandKey - documentCode" to the id found; only non-null results are stored, so
        /// codes that were not found are queried again on every call.
        /// </summary>
        private static Hashtable g_sysDocuments ;
        /// <summary>
        /// Maps a command key such as "TYPES : ALD_SQL" to its prepared command; the key is what
        /// callers pass as the type argument of FindSystemDocument.
        /// </summary>
        private static Hashtable g_commands ;

        #region Multi-user methods
        /// <summary>
        /// Multi-user initializing (connection level)
		/// </summary>
		private static void InitializeCommands()
		{
			// The same parameter variables are reused for every command built below; only the
			// order of the Add calls matters.
			IDbCommand oCommand = null;
			IDataParameter oParameter0 ;
			IDataParameter oParameter1  ;
			IDataParameter oParameter2  ;
			IDataParameter oParameter3  ;
			IDataParameter oParameter4 ;
			IDataParameter oParameter5 ;
			IDataParameter oParameter6 ;
			IDataParameter oParameter7  ;
			IDataParameter oParameter8  ;
			IDataParameter oParameter9  ;
			IDataParameter oParameter10;

			// Old commands are disposed and the table emptied first, because Hashtable.Add throws
			// on a key that already exists when this runs again after a reconnect.
			DisposeCommands();

			// The '?' placeholders are positional, so the parts of the document code must come in
			// placeholder order: here "type : product : action", compared case-insensitively
			// through upper().
			oCommand=Connection.CreateCommand(@"  
select t_actions.id
from dbo.t_actions,dbo.t_types,dbo.t_aladdin_products
where
	t_aladdin_products.id=t_types.product_id and
	t_types.id=t_actions.type_id    and
	upper(t_types.type_code)=upper(?) and
	upper(t_aladdin_products.product_code)=upper(?) and
	upper(t_actions.action_code)=upper(?)
" );
			// Parameters are created without names or values; FindSystemDocument fills their Value
			// just before each execution.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			 
			// Three parameters, so a code for this key must split into exactly three
			// colon-separated parts.
			g_commands.Add("ACTIONS : ALD_SQL",oCommand);
			
			// action2relation
			oCommand=Connection.CreateCommand(@" 
select ar.id
from 
    dbo.t_action2relation ar,
	dbo.t_relation         r,
	dbo.t_actions          a,
	dbo.t_types          t1,
	dbo.t_types          t2,
	dbo.t_types          t3,
	dbo.t_aladdin_products ap1,
	dbo.t_aladdin_products ap2,
	dbo.t_aladdin_products ap3
where
	r.id=ar.rel_id          and
	a.id=ar.action_id         and
	t1.id=r.s_type_id        and
	t2.id=r.t_type_id        and
	t3.id=a.type_id          and
	ap1.id=t1.product_id    and
	ap2.id=t2.product_id    and
	ap3.id=t3.product_id	and
	upper(t1.type_code   )=upper(?) and
	upper(ap1.product_code)=upper(?) and
	upper(t2.type_code   )=upper(?) and 
	upper(ap2.product_code)=upper(?) and
	upper(r.rel_code     )=upper(?) and
	upper(t3.type_code   )=upper(?) and
	upper(ap3.product_code)=upper(?) and
	upper(a.action_code  )=upper(?) 
" );
			// Eight parts in order: source type, source product, target type, target product,
			// relation code, then the action's type, product and action code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			oParameter3=oCommand.CreateParameter();
			oParameter4=oCommand.CreateParameter();
			oParameter5=oCommand.CreateParameter();
			oParameter6=oCommand.CreateParameter();
			oParameter7=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			oCommand.Parameters.Add(oParameter3);
			oCommand.Parameters.Add(oParameter4);
			oCommand.Parameters.Add(oParameter5);
			oCommand.Parameters.Add(oParameter6);
			oCommand.Parameters.Add(oParameter7);
			 
			g_commands.Add("ACTION2RELATION : ALD_SQL",oCommand);
			
			// ACTION2RELATION2PROPS
			oCommand=Connection.CreateCommand(@" 
select arp.id
from
dbo.t_action2relation2props arp,
dbo.t_props p,
dbo.t_action2relation ar,
dbo.t_relation r,
dbo.t_actions a,
dbo.t_types t1,
dbo.t_types t2,
dbo.t_types t3,
dbo.t_types t4,
dbo.t_aladdin_products ap1,
dbo.t_aladdin_products ap2,
dbo.t_aladdin_products ap3,
dbo.t_aladdin_products ap4

where 
p.id=arp.prop_id and
ar.id=arp.action2rel_id
and r.id=ar.rel_id and
a.id=ar.action_id and
t1.id=p.type_id and
t2.id=r.s_type_id and
t3.id=r.t_type_id and
t4.id=a.type_id and
ap1.id=t1.product_id and
ap2.id=t2.product_id and
ap3.id=t3.product_id and
ap4.id=t4.product_id and
upper(t2.type_code   )=upper(?) and
upper(ap2.product_code)=upper(?) and
upper(t3.type_code   )=upper(?) and
upper(ap3.product_code)=upper(?) and
upper(r.rel_code     )=upper(?) and
upper(t4.type_code   )=upper(?) and
upper(ap4.product_code)=upper(?) and
upper(a.action_code  )=upper(?) and
upper(t1.type_code   )=upper(?) and
upper(ap1.product_code)=upper(?) and
upper(p.prop_code    )=upper(?)
 
" );
			// Eleven parts: relation source type and product, target type and product, relation
			// code, action type, product and code, then the property's type, product and property
			// code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			oParameter3=oCommand.CreateParameter();
			oParameter4=oCommand.CreateParameter();
			oParameter5=oCommand.CreateParameter();
			oParameter6=oCommand.CreateParameter();
			oParameter7=oCommand.CreateParameter();
			oParameter8=oCommand.CreateParameter();
			oParameter9=oCommand.CreateParameter();
			oParameter10=oCommand.CreateParameter();

			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			oCommand.Parameters.Add(oParameter3);
			oCommand.Parameters.Add(oParameter4);
			oCommand.Parameters.Add(oParameter5);
			oCommand.Parameters.Add(oParameter6);
			oCommand.Parameters.Add(oParameter7);
			oCommand.Parameters.Add(oParameter8);
			oCommand.Parameters.Add(oParameter9);
			oCommand.Parameters.Add(oParameter10);

			g_commands.Add("ACTION2RELATION2PROPS : ALD_SQL",oCommand);
			
			// ALIASES
			oCommand=Connection.CreateCommand(@"  
select a.id
from
dbo.t_aliases a,
dbo.t_types t,
dbo.t_aladdin_products ap
where t.id=a.doc_type_id and ap.id=t.product_id
	and upper(a.alias_name)=upper(?)
	and upper(t.type_code)=upper(?)
	and upper(ap.product_code)=upper(?)
" ); 
			// The alias name comes first here, then the document type code and product code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			 
			g_commands.Add("ALIASES : ALD_SQL",oCommand);
				
				
			// BINDS		
			oCommand=Connection.CreateCommand(@"  
select t_binds.id
from dbo.t_binds,
dbo.t_actions a1, dbo.t_types t1, dbo.t_aladdin_products p1,
dbo.t_actions a2, dbo.t_types t2, dbo.t_aladdin_products p2
where a1.id=t_binds.s_action_id and t1.id=a1.type_id and p1.id=t1.product_id
and a2.id=t_binds.t_action_id and t2.id=a2.type_id and p2.id=t2.product_id
	and upper(t1.type_code   )=upper(?)
    and upper(p1.product_code)=upper(?) 
    and upper(a1.action_code )=upper(?)
    and upper(t2.type_code   )=upper(?)
    and upper(p2.product_code)=upper(?)  
    and upper(a2.action_code )=upper(?) 
" ); 
			// Six parts: the source action's type, product and action code, then the same three
			// for the target action.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			oParameter3=oCommand.CreateParameter();
			oParameter4=oCommand.CreateParameter();
			oParameter5=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			oCommand.Parameters.Add(oParameter3);
			oCommand.Parameters.Add(oParameter4);
			oCommand.Parameters.Add(oParameter5);
			 
			g_commands.Add("BINDS : ALD_SQL",oCommand);
			
			
			// CALCPROP
			oCommand=Connection.CreateCommand(@"  
select t_calcprop.id
from dbo.t_calcprop, dbo.t_actions, dbo.t_types, dbo.t_aladdin_products
where t_aladdin_products.id=t_types.product_id
	and t_types.id=t_actions.type_id
	and t_actions.id=t_calcprop.action_id    
	and upper(t_types.type_code)=upper(?)           
	and upper(t_aladdin_products.product_code)=upper(?)
	and upper(t_actions.action_code)=upper(?)       
	and upper(t_calcprop.calc_code)=upper(?)
" ); 
			// Four parts: type, product, action code, then the calculation code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			oParameter3=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			oCommand.Parameters.Add(oParameter3);
			 
			g_commands.Add("CALCPROP : ALD_SQL",oCommand);
			
			// FILTER2ACTION
			oCommand=Connection.CreateCommand(@"  
select t_filter2action.id
from dbo.t_filter2action, dbo.t_actions, dbo.t_types, dbo.t_aladdin_products 
where t_aladdin_products.id=t_types.product_id
	and t_types.id=t_actions.type_id
	and t_actions.id=t_filter2action.action_id
	and upper(t_types.type_code)=upper(?)
	and upper(t_aladdin_products.product_code)=upper(?) 
	and upper(t_actions.action_code)=upper(?) 
	and upper(t_filter2action.filter_code)=upper(?)
" ); 
			// Four parts as for CALCPROP, with the filter code last.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			oParameter3=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			oCommand.Parameters.Add(oParameter3);
			 
			g_commands.Add("FILTER2ACTION : ALD_SQL",oCommand);
			
			// PROPS
			oCommand=Connection.CreateCommand(@"  
select t_props.id
from dbo.t_props, dbo.t_types, dbo.t_aladdin_products
where 
	t_aladdin_products.id=t_types.product_id              
	and  t_types.id=t_props.type_id     
	and upper(t_types.type_code)=upper(?)           
	and upper(t_aladdin_products.product_code)=upper(?) 
	and upper(t_props.prop_code)=upper(?)
" ); 
			// Three parts: type, product, property code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			 
			g_commands.Add("PROPS : ALD_SQL",oCommand);
			
			// RELATION
			oCommand=Connection.CreateCommand(@"  
select t_relation.id
from dbo.t_relation, dbo.t_types t1, dbo.t_aladdin_products p1, dbo.t_types t2, dbo.t_aladdin_products p2
where p1.id=t1.product_id and t1.id=t_relation.s_type_id and p2.id=t2.product_id and t2.id=t_relation.t_type_id
and upper(t1.type_code)=upper(?) and upper(p1.product_code)=upper(?) 
and upper(t2.type_code)=upper(?) and upper(p2.product_code)=upper(?) 
and upper(t_relation.rel_code)=upper(?)
" );
			// Five parts: source type and product, target type and product, then the relation
			// code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			oParameter3=oCommand.CreateParameter();
			oParameter4=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			oCommand.Parameters.Add(oParameter3);
			oCommand.Parameters.Add(oParameter4);
			 
			g_commands.Add("RELATION : ALD_SQL",oCommand);
			
			// STATES
			oCommand=Connection.CreateCommand(@"  
select t_states.id 
from dbo.t_states, dbo.t_types, dbo.t_aladdin_products
where t_aladdin_products.id=t_types.product_id 
and t_types.id=t_states.type_id
and upper(t_types.type_code)=upper(?) 
and upper(t_aladdin_products.product_code)=upper(?) 
and upper(t_states.state_code)=upper(?)
" ); 
			// Three parts: type, product, state code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			 
			g_commands.Add("STATES : ALD_SQL",oCommand);
			
			// STATE2ACTION
			oCommand=Connection.CreateCommand(@"  
select t_state2action.id 
from dbo.t_state2action, dbo.t_actions, dbo.t_types t1, dbo.t_aladdin_products p1, dbo.t_states, dbo.t_types t2, dbo.t_aladdin_products p2
where t_actions.id=t_state2action.action_id and t1.id=t_actions.type_id and p1.id=t1.product_id
and t_states.id=t_state2action.state_id and t2.id=t_states.type_id and p2.id=t2.product_id
	and upper(t2.type_code)=upper(?)
	and upper(p2.product_code)=upper(?) 
	and upper(t_states.state_code)=upper(?) 
	and upper(t1.type_code)=upper(?)
	and upper(p1.product_code)=upper(?) 
	and upper(t_actions.action_code)=upper(?)
" );
			// The state's type, product and state code come first, then the action's type, product
			// and action code, following the placeholder order rather than the table order in
			// FROM.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			oParameter3=oCommand.CreateParameter();
			oParameter4=oCommand.CreateParameter();
			oParameter5=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			oCommand.Parameters.Add(oParameter3);
			oCommand.Parameters.Add(oParameter4);
			oCommand.Parameters.Add(oParameter5);
			 
			g_commands.Add("STATE2ACTION : ALD_SQL",oCommand);
			
			// STATENAME
			oCommand=Connection.CreateCommand(@"  
select t_states_list.id 
from dbo.t_states_list
where upper(state_name)=upper(?)
"
);
			// The only single-part key besides ALADDIN_PRODUCT: the whole code is one state name.
			oParameter0=oCommand.CreateParameter();
			oCommand.Parameters.Add(oParameter0);
			g_commands.Add("STATENAME : ALD_SQL",oCommand);		
			// STATE2PROP
			oCommand=Connection.CreateCommand(@"  
select t_state2prop.id 
from dbo.t_state2prop, dbo.t_props, dbo.t_types t1, dbo.t_aladdin_products p1, dbo.t_states, dbo.t_types t2, dbo.t_aladdin_products p2
where t_props.id=t_state2prop.prop_id and t1.id=t_props.type_id and p1.id=t1.product_id
and t_states.id=t_state2prop.state_id and t2.id=t_states.type_id and p2.id=t2.product_id
	and upper(t2.type_code)=upper(?) 
	and upper(p2.product_code)=upper(?) 
	and upper(t_states.state_code)=upper(?) 
	and upper(t1.type_code)=upper(?)
	and upper(p1.product_code)=upper(?) 
	and upper(t_props.prop_code)=upper(?)
" );
			// Same layout as STATE2ACTION, with the property's type, product and property code in
			// the last three places.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			oParameter3=oCommand.CreateParameter();
			oParameter4=oCommand.CreateParameter();
			oParameter5=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			oCommand.Parameters.Add(oParameter3);
			oCommand.Parameters.Add(oParameter4);
			oCommand.Parameters.Add(oParameter5);
			 
			g_commands.Add("STATE2PROP : ALD_SQL",oCommand);
			
			// TYPES
			oCommand=Connection.CreateCommand(@"  
select t_types.id 
from dbo.t_types, dbo.t_aladdin_products
where 
	t_aladdin_products.id=t_types.product_id 
	and upper(t_types.type_code)=upper(?)
	and upper(t_aladdin_products.product_code)=upper(?)
" );
			// Two parts: type code, then product code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			  
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			g_commands.Add("TYPES : ALD_SQL",oCommand);	
			
			
			// PATTERN
			oCommand=Connection.CreateCommand(@"  
select p.id
from dbo.t_patterns p, dbo.t_aladdin_products ap
where ap.id=p.product_id
	and upper(p.pat_name)=upper(?)
	and upper(ap.product_code)=upper(?)
");  	
			
			// Two parts: pattern name, then product code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			g_commands.Add("PATTERN : ALD_SQL",oCommand);	
			
			// PATTERN_ARGS
			oCommand=Connection.CreateCommand(@"  
select pa.id
from dbo.t_patternarg pa, dbo.t_patterns p, dbo.t_aladdin_products ap
where p.id=pa.pat_id and ap.id=p.product_id
	and upper(pa.arg_name)=upper(?)
	and upper(p.pat_name)=upper(?)
	and upper(ap.product_code)=upper(?)
");  	
			
			// Three parts: argument name, pattern name, product code.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oParameter2=oCommand.CreateParameter();
			 
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			oCommand.Parameters.Add(oParameter2);
			g_commands.Add("PATTERN_ARGS : ALD_SQL",oCommand);	
			
			// ALADDIN PRODUCTS
			oCommand=Connection.CreateCommand( @"
			select id from dbo.t_aladdin_products where upper(product_name)=upper(?)
			"); 
			// One part, matched against product_name rather than product_code.
			oParameter0=oCommand.CreateParameter();
			oCommand.Parameters.Add(oParameter0); 
			g_commands.Add("ALADDIN_PRODUCT : ALD_SQL",oCommand);
			
			// SIMPLE
			oCommand=Connection.CreateCommand( @"
			select 1 from dbo.t_simples where id=? and type_id=?
			"); 
			// Selects the constant 1 when the row exists, so FindSystemDocument returns "1" or
			// null; the code is "id : type_id".
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			g_commands.Add("SIMPLES : ALD_SQL",oCommand);
			
			// SIMPLE.TYPED
			oCommand=Connection.CreateCommand( @"
			select 1 from dbo.t_block_simples where id=? and type_id=?
			"); 
			// Same existence check against t_block_simples, stored under a key ending in ALD_TYPED
			// rather than ALD_SQL.
			oParameter0=oCommand.CreateParameter();
			oParameter1=oCommand.CreateParameter();
			oCommand.Parameters.Add(oParameter0);
			oCommand.Parameters.Add(oParameter1);
			g_commands.Add("SIMPLES_BLOCK1 : ALD_TYPED",oCommand);
			
		}
		/// <summary>
		/// Dispose all dynamic dbcommands (connection level)
		/// </summary>
		private static void DisposeCommands()
		{
			// Returns without doing anything when the table has not been created.
			if(g_commands==null)return;
			foreach(IDbCommand cmd in g_commands.Values)if (cmd!=null)cmd.Dispose();
			// Emptied so InitializeCommands can add the same keys again.
			g_commands.Clear();
		}


		/// <summary>
		/// Example: type "TYPES : ALD_SQL" and doc "ORDER : SALES" split into "ORDER " and "
		/// SALES", are trimmed and bound to the two parameters, and the id returned by the query is
		/// cached under "TYPES : ALD_SQL - ORDER : SALES". Unlike the getters, this does not use
		/// Enter/Leave.
		/// </summary>
		public  static string FindSystemDocument(string type, string doc)
		{
			string sKey;
			IDbCommand oCMD;
			string[] accCodes;
			int i;
			string sItem;
			string sResult;
			// The key uses doc before trimming, so "A:B" and "A : B" are cached under separate
			// entries even though they query the same row.
			sKey=type+" - "+doc;
			
			
			try
			{
				// A cache hit returns without touching the database.
				if(g_sysDocuments.Contains(sKey))sResult=(string)g_sysDocuments[sKey];
				else{
					// A key not in the table gives null here, and the Parameters access on the
					// next line then throws, which the catch below reports as a document that was
					// not found.
					oCMD=(IDbCommand)g_commands[type];
		
					// Empty parts are kept, so "A::B" gives three parts, one of them empty.
					accCodes=doc.Split(new char[]{':'});
					
					// The part count must equal the command's parameter count; for example, a
					// two-part code against the three-parameter PROPS command is rejected.
					if(accCodes.Length != oCMD.Parameters.Count)
						throw new AladdinException
						("Количество частей кода документа не совпадает с количеством параметров соответствующего запроса."); 
					
					for(i=0;i<accCodes.Length;i++)
					{
						sItem=accCodes[i].Trim();
						((IDataParameter)oCMD.Parameters[i]).Value=sItem;
					}
		
					// Convert.ToString turns both a null result (no rows) and DBNull into an empty
					// string, which the next line maps to null.
					sResult=Convert.ToString(oCMD.ExecuteScalar());
					sResult=sResult==string.Empty?null:sResult;
					// Only ids that were found are cached.
					if(sResult!=null) 
						g_sysDocuments.Add(sKey,sResult);
				} 

				return sResult;
				
			} 
			catch(Exception e)
			{
				// Every failure, including the count check above and any database error, is
				// rethrown as this wrapper carrying the type and code.
				AladdinException ae=new AladdinException("Системный документ не найден.",e);
							   ae.AddParameter("Код типа документа",type);
							   ae.AddParameter("Код документа",doc);
				throw ae;
			}			
             
		} 
		
		
		/// <summary>
		/// The argument must have the form "id : type_id"; a true answer is served from the cache
		/// afterwards, while a false answer is queried again each time.
		/// </summary>
		public static bool SimpleExists(string simple) 
		{
			if(FindSystemDocument("SIMPLES : ALD_SQL",simple)==null)
				
				return false;
			
			return true;
			
		}
		
		/// <summary>
		/// Same check against the typed block table under the ALD_TYPED key.
		/// </summary>
		public static bool SimpleTypedExists(string simple) 
		{
			if(FindSystemDocument("SIMPLES_BLOCK1 : ALD_TYPED",simple)==null)
				
				return false;
			
			return true;
			
		}

		#endregion
        
        #region Static properties
        /// <summary>
        /// Loads the collection once per connection. The load runs between Enter and Leave, and
        /// queued deferred requests run after Leave, so they may call Document members again.
        /// </summary>
        public static ProductCollection Products
        {
            get
            {
                try
                {
                    try
                    {
                        // Enter increments even when it throws, which keeps the counter balanced
                        // with the Leave in finally.
                        Enter();
                        CheckConnectionState();
                        if(_products==null)LoadProducts();
                    }
                    finally{Leave();}
                    // By now the counter is back to 0, so delegates queued during the load can use
                    // the public members.
                    ProcessDeferredRequests();
                    return _products;
                }
                catch(Exception e)
                {
                    throw new AladdinException("Список продуктов не получен.",e);     
                }
            }
        }
        /// <summary>
        /// Same guarded lazy-load pattern as Products, for patterns.
        /// </summary>
        public static PatternCollection Patterns
        {
            get
            {
                try
                {
                    try
                    {
                        Enter();
                        CheckConnectionState();
                        if(_patterns==null)LoadPatterns();
                    }
                    finally{Leave();}
                    ProcessDeferredRequests();
                    return _patterns;
                }
                catch(Exception e)
                {
                    throw new AladdinException("Список шаблонов не получен.",e);     
                }
            }
        }
        /// <summary>
        /// Same pattern, for sites.
        /// </summary>
        public static SiteCollection Sites
        {
            get
            {
                try
                {
                    try
                    {
                        Enter();
                        CheckConnectionState();
                        if(_sites==null)LoadSites();
                    }
                    finally{Leave();}
                    ProcessDeferredRequests();
                    return _sites;
                }
                catch(Exception e)
                {
                    throw new AladdinException("Список площадок не получен.",e);
                }
            }
        }
		/// <summary>
		/// Same pattern, for state names.
		/// </summary>
		public static StateNameCollection StateNames
		{
			get
			{
				try
				{
					try
					{
						Enter();
						CheckConnectionState();
						if(_stateNames==null)LoadStateNames();
					}
					finally{Leave();}
					ProcessDeferredRequests();
					return _stateNames;
				}
				catch(Exception e)
				{
					throw new AladdinException("Список наименований состояний не получен.",e);
				}
			}
		}
        /// <summary>
        /// Same pattern, for number generators, held in g_numgens.
        /// </summary>
        public static NumgenCollection NumberGenerators 
         {
             get
             {
                 try
                 {
                     try
                     {
                         Enter();
                         CheckConnectionState();
                         if(g_numgens==null)LoadNumgens();
                     }
                     finally{Leave();}
                     ProcessDeferredRequests();
                     return g_numgens;
                 }
                 catch(Exception e)
                 {
                     throw new AladdinException("Список генераторов номеров не получен.",e);     
                 }
             }
         }
        #endregion

        #region Static constructors
        /// <summary>
        /// Subscribes to connection events and creates the shared containers before any handler can
        /// use them.
        /// </summary>
        static Document()
        {
        	Connection.Connected    += new EventHandler(ConnectionConnectedHandler);
			Connection.Disconnected += new EventHandler(ConnectionDisconnectedHandler);
             
             _loadedTypes=new DocumentTypeCache();
             
             _defferedRequests=new Queue();
             _processingDefferedRequests=false;
             
             g_sysDocuments=new Hashtable();
             
             g_commands=new Hashtable();
             
             // If the connection was opened before this class was first touched, the Connected
             // event has already fired, so the handler is called directly.
             if(Connection.IsConnected)ConnectionConnectedHandler(null,new EventArgs());
        }
        #endregion
        
        #region Static private methods
        /// <summary>
        /// On connect, starts an empty type cache, drops cached ids and rebuilds every command on
        /// the new connection.
        /// </summary>
        private static void ConnectionConnectedHandler(object sender,EventArgs e)
        {
            try
            {
                _loadedTypes=new DocumentTypeCache();
                g_sysDocuments.Clear();
                InitializeCommands();
            }
            catch(Exception Ex)
            {
                throw new AladdinException("Подключение не проинициализировано.",Ex);
            }
        }
        /// <summary>
        /// On disconnect, disposes each cache and sets it to null so the next access reloads it
        /// from the new connection; the ids cache is only cleared.
        /// </summary>
        private static void ConnectionDisconnectedHandler(object sender,EventArgs e)
        {
            try
            {
                if(_loadedTypes!=null)
                {
                    _loadedTypes.Dispose();
                    _loadedTypes=null;
                }
                if(_patterns!=null)
                {
                    _patterns.Dispose();
                    _patterns=null;
                }
                if(_products!=null)
                {
                    _products.Dispose();
                    _products=null;	
                }
                if(_sites!=null)
                {
                    _sites.Dispose();
                    _sites=null;
                }	
				if(_stateNames!=null)
				{
					_stateNames.Dispose();
					_stateNames=null;
				}
                if(g_numgens!=null)
                {
                    g_numgens.Dispose();
                    g_numgens=null;
                }
                if(g_sysDocuments!=null)
                {
                    g_sysDocuments.Clear();
                }
                // Collects, waits for finalizers, then collects again, so objects released by
                // finalizers are reclaimed too.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch(Exception Ex)
            {
                throw new AladdinException("Кэши уровня соединения не очищены.",Ex);
            }
        }
        
        /// <summary>
        /// Called after Enter in every guarded section, so the finally's Leave still runs when this
        /// throws.
        /// </summary>
        private static void CheckConnectionState()
        {
            if(!Connection.IsConnected)
                throw new InvalidOperationException("Для данной операции необходимо соединение с БД.");
        }
        /// <summary>
        /// Only the first row of the first result set is used, as the root. Each row of every later
        /// result set has its own SID in column 0 and its parent's SID in column 1. Example: root
        /// "1"; next set ("2","1"), ("3","1"); next set ("4","2"): rows 2 and 3 reuse lastParent
        /// (the root), and row 4 looks up tuple "2". A parent must appear in an earlier set or row,
        /// otherwise the lookup gives null.
        /// </summary>
        private static Tuple RestoreHierarchy(IDataReader reader)
        {
            Tuple       parent=null;
            Tuple       lastParent=null;
            Hashtable   SidHash=null;
            string      parentSid=String.Empty;
            
            try
            {
                // An empty first result set is an error, not an empty tree.
                if(reader.Read()==false)throw new AladdinException("Запрос не вернул данных.");
                
                SidHash=new Hashtable();
                parent=new Tuple(reader);                    
                SidHash.Add(parent.SID,parent);
                
                lastParent=parent;
                
                while(reader.NextResult())
                {
                    while(reader.Read())
                    {
                        parentSid=reader[1].ToString();
                        // Consecutive rows with the same parent skip the hash lookup by reusing
                        // lastParent.
                        if(parentSid!=lastParent.SID) 
                            lastParent=(Tuple)SidHash[parentSid];
                        // A duplicate SID makes Hashtable.Add throw, and the whole rebuild fails.
                        SidHash.Add(reader[0],new Tuple(reader,lastParent));
                    }
                }

                return parent;
            }
            catch(Exception e)
            {
                throw new AladdinException("Иерархия записей документа не восстановлена.",e);
            }
            finally
            {
                // The reader is closed whether the rebuild succeeds or fails.
                reader.Close    ();
            }
        }
        /// <summary>
        /// Runs the stored procedure and wraps the rebuilt root in the collection; on failure
        /// _products stays null, so the next access tries again.
        /// </summary>
        private static void LoadProducts()
        {
            try
            {
                _products=new ProductCollection(RestoreHierarchy(Connection.ExecuteReader("exec dbo.ap_products_load")));
            } 
            catch(Exception e)
            {
                throw new AladdinException("Список установленных продуктов не загружен.",e);
            }
        }
        /// <summary>
        /// Same as LoadProducts, for patterns.
        /// </summary>
        private static void LoadPatterns()
        {
            try
            {
                _patterns=new PatternCollection(RestoreHierarchy(Connection.ExecuteReader("exec dbo.ap_patterns_load")));
            } 
            catch(Exception e)
            {
                throw new AladdinException("Шаблоны методов не загружены.",e);
            }
        }
        /// <summary>
        /// Same as LoadProducts, for sites.
        /// </summary>
        private static void LoadSites()
        {
            try
            {
                _sites=new SiteCollection(RestoreHierarchy(Connection.ExecuteReader("exec dbo.ap_sites_load")));
            } 
            catch(Exception e)
            {
                throw new AladdinException("Список площадок не загружен.",e);
            }
        }

		/// <summary>
		/// Same as LoadProducts, for state names.
		/// </summary>
		private static void LoadStateNames()
		{
			try
			{
				_stateNames=new StateNameCollection(RestoreHierarchy(Connection.ExecuteReader("exec dbo.ap_statenames_load")));
			} 
			catch(Exception e)
			{
				throw new AladdinException("Наименования статусов не загружены.",e);
			}
		}
		
        /// <summary>
        /// Same as LoadProducts, for number generators.
        /// </summary>
        private static void LoadNumgens()
        {
            try
            {
                g_numgens=new NumgenCollection(RestoreHierarchy(Connection.ExecuteReader("exec dbo.ap_numgens_load")));
            } 
            catch(Exception e)
            {
                throw new AladdinException("Генераторы номеров незагружены.",e);
            }
        }


        /// <summary>
        /// A second entry before Leave (for example, a collection constructor calling a getter)
        /// pushes the count to 2 and throws; such work must be queued with DefferRequest instead.
        /// </summary>
        private static void Enter()
        {
            _enterCount++;
            if(_enterCount > 1)throw new InvalidOperationException("Рекурсивные вызовы методов класса Document невозможны. "+Environment.NewLine+
                                                                   "Вместо этого воспользуйтесь отложенными вызовами (см. метод Document.DefferRequest()).");
        }
        /// <summary>
        /// After decrementing, anything other than 0 means the calls were not balanced, and this
        /// throws as well.
        /// </summary>
        private static void Leave()
        {
            _enterCount--;
            if(_enterCount != 0)throw new InvalidOperationException("Рекурсивные вызовы методов класса Document невозможны. "+Environment.NewLine+
                                                                    "Вместо этого воспользуйтесь отложенными вызовами (см. метод Document.DefferRequest()).");
        }
        /// <summary>
        /// Drains the queue in FIFO order, including delegates enqueued while it drains. The flag,
        /// reset in finally, keeps a nested call from running the loop twice. If a delegate throws,
        /// the delegates still queued stay for the next drain.
        /// </summary>
        private static void ProcessDeferredRequests()
        {
            DefferedRequestDelegate request=null;
            try
            {
                if(_processingDefferedRequests==false)
                {
                    _processingDefferedRequests=true;
                    try
                    {
                        while(_defferedRequests.Count > 0)
                        {
                            request=(DefferedRequestDelegate)(_defferedRequests.Dequeue());
                            request();
                        }
                    }
                    finally{_processingDefferedRequests=false;}
                }
            }
            catch(Exception e)
            {
                AladdinException ae=new AladdinException("Отложенный вызов не обработан.",e);
                                 // Records the type that declares the failing delegate's method.
                                 ae.AddParameter("Делегат вызова",request.Method.DeclaringType);
                throw ae;
            }
        }
        #endregion

		/// <summary>
		/// Поместить вызов в очередь.
		/// </summary>
		/// <remarks>
		/// Отложенный вызов должен быть размещён в сценарии, инициируемом извне
		/// класса Document (через любой метод, кроме private). Все иные сценарии
		/// выбрасывают исключение ("рекурсивные вызовы невозможны"),
		/// в которое включается сообщение об ошибке из entry point'а сценария.
		/// </remarks>
		/// <param name="request">Делегат вызова</param>
		internal static void DefferRequest(DefferedRequestDelegate request)
		{
			try
			{
				// Accepted only while a guarded section is active (count of 1), i.e. from code
				// reached through a getter or LoadType; the delegate runs after that section's
				// Leave.
				if(_enterCount<1)
					throw new AladdinException("Отложенный вызов может быть размещён только в сценария, инициируемых не private методами класса Document.");
				
				// Queued requests run in the order they were placed.
				_defferedRequests.Enqueue(request);
			}
			catch(Exception e)
			{
				AladdinException ae=new AladdinException("Отложенный вызов не может быть размещён.",e);
								 // The delegate is recorded so the failure can be traced to its
								 // caller.
								 ae.AddParameter("Делегат вызова",request);
				throw ae;
			}
		}
		
        /// <summary>
        /// Returns the cached type for sid, or loads it with ap_type_load inside the guarded
        /// section and caches it. Deferred requests run afterwards, and any failure is wrapped with
        /// the type (null if it failed before creation) and the sid.
        /// </summary>
        public static DocumentType LoadType(string sid)
        {
            DocumentType    type=null;
            
            try
            {
                try
                {
                    Enter();
                    CheckConnectionState();
                    
                    type=_loadedTypes.Retrieve(sid);
                    if(type==null)
                    {
                        // A fresh one-off command is used here instead of the prepared table, and
                        // it is disposed in finally after the reader has been consumed.
                        IDbCommand command=Connection.CreateCommand("exec dbo.ap_type_load ?");
                        try
                        {
                            IDataParameter parameter=command.CreateParameter();
                            parameter.Value=sid;
                            command.Parameters.Add(parameter);
                            type=new DocumentType(RestoreHierarchy(command.ExecuteReader()));
                        }
                        finally{command.Dispose();}
                        // Cached only after construction succeeds, so a failed load leaves nothing
                        // behind and is retried on the next call.
                        _loadedTypes.Add(type);
                    }
                }
                finally{Leave();}
            
                ProcessDeferredRequests();
            
                return type;
            }
            catch(Exception e)
            {
                AladdinException ae=new AladdinException("Тип документа не загружен.",e);
                                 ae.AddParameter("Тип документа",type);
                                 ae.AddParameter("Идентификатор",sid);
                throw ae;
            }
        }
    }
}
