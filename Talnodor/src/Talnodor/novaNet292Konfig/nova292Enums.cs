/*
 * Declares four internal enums; all set explicit values except UpdateDevStatus, whose members take
 * the defaults 0 and 1.
 */
namespace Talnodor.novaNet292Konfig {

	#region "Enum's"
	enum UpdateDeviceType {
		noDevice		= 0,
		nova292		= 1,
		nova250Color	= 2,
		nova250Mono	= 3
	}

	enum UpdateDevStatus {
		PowerON,
		IsRunning
	}

	enum TestAntwortArt {
		Antw_NoTest			=	0,
		Antw_OK_all			=	1,
		Antw_OK_Start			=	2,
		Antw_OK_Contains		=	3,
		Antw_OK_Wait			=	5,
		/// <summary>
		/// Each ERR value is the OK value with the same suffix plus 10 (1→11, 2→12, 3→13);
		/// Antw_OK_Wait has no ERR pair.
		/// </summary>
		Antw_ERR_all			=	11,
		Antw_ERR_Start		=	12,
		Antw_ERR_Contains		=	13
	}

	enum KonfigReadMethode {
		undef				= -1,
		CASE				= 0,
		FTP				= 1,
		COM				= 2
	}

	#endregion enum
}
