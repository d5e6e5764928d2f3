// Ejemplo: lee un CFDI timbrado, muestra su timbre y lo archiva en AppConfig.disco/aaaa/mm/RFC/UUID.xml
using System;
using lib_00;
using lib_q;
using lib_r;

// The path of the XML file must be the first argument; without it the program exits with 1.
if (args.Length < 1) {
	Console.WriteLine("uso: dotnet run --project example -- archivo.xml");
	return 1;
}
string xml = CfdiUtil.lee_arch_ut8(args[0]);
string nodo;
// An empty string means success; any other text is printed and the program ends with 1.
string err = CfdiUtil.get_nodoTimbre(xml, out nodo);
if (err != "") {
	Console.WriteLine("Error: " + err);
	return 1;
}
string uuid, sello_sat, serie_sat, sello_orig, rfc_pac, leyenda;
DateTime fecha;
CfdiUtil.get_timbre11(nodo, out uuid, out fecha, out sello_sat, out serie_sat, out sello_orig, out rfc_pac, out leyenda);
string rfc = CfdiUtil.get_xml(xml, "cfdi:Emisor Rfc");
Console.WriteLine("UUID:           " + uuid);
Console.WriteLine("FechaTimbrado:  " + CfdiUtil.fecha_xml(fecha));
Console.WriteLine("Rfc emisor:     " + rfc + (CfdiUtil.valida_RFC(rfc) ? " (valido)" : " (invalido)"));
Console.WriteLine("Cadena timbre:  " + CfdiUtil.gen_cadena_tim11(uuid, fecha, rfc_pac, sello_orig, serie_sat, sello_sat, leyenda));
string fch = CfdiCommonUtil.editf(fecha, "aaaa/mm");
err = CfdiUtil.saveFile3(AppConfig.disco, fch, rfc, uuid + ".xml", xml);
Console.WriteLine(err == "" ? "Archivado en " + AppConfig.disco + "/" + fch + "/" + rfc + "/" + uuid + ".xml" : err);
// The exit code is 0 only when saveFile3 returned an empty string.
return err == "" ? 0 : 1;
