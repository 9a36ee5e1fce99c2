using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Programs;
using System;

// The host page's part: a context with its data stores, the signed-in user in the web session.
IGxContext context = new GxContext( );
DataStoreUtil.LoadDataStores( context);
context.GetSession().Set("SES_CODIGO_USUARIO", args[0]);
Console.WriteLine(new pract_min_falt_registrar(context).executeUdp());
context.CloseConnections();
