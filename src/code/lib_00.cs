namespace lib_00
{
	public static class AppConfig
	{
		//=================================================================
		public static string disco = "."; // carpeta base de cfdi/..., la pone quien llama
	} // AppConfig
} // lib_00
