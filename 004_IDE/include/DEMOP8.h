/* DEMOP8 registers (cc1 C compiler); general RAM 0x20-0xFF, bank 1 from 0x80 */
#ifndef DEMOP8_H
#define DEMOP8_H
#define INDF    (*(volatile unsigned char *)0x00)
#define TMR0    (*(volatile unsigned char *)0x01)
#define PCL     (*(volatile unsigned char *)0x02)
#define STATUS  (*(volatile unsigned char *)0x03)
#define FSR     (*(volatile unsigned char *)0x04)
#define PORTA   (*(volatile unsigned char *)0x05)
#define PORTB   (*(volatile unsigned char *)0x06)
#define PCLATH  (*(volatile unsigned char *)0x0A)
#define INTCON  (*(volatile unsigned char *)0x0B)
#endif
